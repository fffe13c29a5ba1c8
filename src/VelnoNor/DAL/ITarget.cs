/*
 * Declares a trigger hook between cards; implementations report back through the ref flag and
 * message arguments.
 */
namespace VelnoNor.DAL
{
	using System;
	using AlveLix ;
	using VelnoNor.Core;

	/// <summary>
	/// 卡片之间的连接点
	/// </summary>
	public interface ITarget
	{
        void RunCardTrigger(PanSession panSession, string Mothod, string cardName, Decimal recordId, AbstractDomainObject obj, ref bool flag, ref string message);
    }
}
