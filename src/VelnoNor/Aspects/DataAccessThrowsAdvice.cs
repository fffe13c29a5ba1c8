/*
 * Turns data-access failures into plain exceptions. When an advised method throws a
 * DataAccessException, AfterThrowing logs it and rethrows an Exception whose message prefix names
 * the category, keeping the original as InnerException.
 */
using System;
using Spring.Aop;
using Spring.Dao;
using AopAlliance.Aop;
using Common.Logging;

namespace VelnoNor.Aspects
{
	public class DataAccessThrowsAdvice : IThrowsAdvice
	{
		private readonly ILog LOG = LogManager.GetLogger("DataAccessThrowsAdvice");

		public void AfterThrowing(DataAccessException daException)
		{
            LOG.Error("数据库操作错误：" + daException.Message);
			if(daException is DataIntegrityViolationException)
			{
				throw new Exception("数据完整性约束:" + daException.Message, daException);
			}

			if(daException is ConcurrencyFailureException)
			{
				throw new Exception("数据并发错误:" + daException.Message, daException);
			}

			// Fallback for every other DataAccessException subtype.
			throw new Exception("数据操作错误:" + daException.Message, daException);
		}
	}
}
