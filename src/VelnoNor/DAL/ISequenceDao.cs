/*
 * Declares id and document-number generation from a name or AdSequence, with SequenceIdStyleEnum
 * naming whether the database or the server assigns ids.
 */
using System;
using AlveLix;
using VelnoNor.Core;

namespace VelnoNor.DAL
{
	#region "SequenceIdStyleEnum"
	public enum SequenceIdStyleEnum
	{
		/// <summary>
		/// 数据库分配ID
		/// </summary>
		DB,
		/// <summary>
		/// 服务器分配ID
		/// </summary>
		Server
	}
	#endregion

	public interface ISequenceDao
	{
		
		String getNextNo(AdSequence seq);

		Decimal getNextId(string name);
		Decimal getNextId(string name,int count);
	}
}
