/*
 * Intercepts data-access calls, reading the first argument as a PanSession and the second as the
 * operation payload. For update, insert and delete it resolves a domain object's record id from
 * card metadata; for other methods it writes the payload at debug level. It then hands control to
 * the target.
 */
using AopAlliance.Intercept;
using Common.Logging;
using AlveLix;
using VelnoNor.Core;
using SelvaNo;
using SelvaNo.Base;
using Spring.Objects;

namespace VelnoNor.Aspects
{
	public class LogAroundAdvice: IMethodInterceptor
	{
		//操作系统日志
		private static readonly ILog LOG = LogManager.GetLogger("PanSchemaDAL");

		public object Invoke(IMethodInvocation invocation)
		{
			//方法名称
			string methodName = invocation.Method.Name;
			//方法参数
			object[] args = invocation.Arguments;
			PanSession session = null; 
		
			if (args[0] != null) {
				session = args[0] as PanSession;
			}
			switch(methodName)
			{
                case "update":
				case "insert":
                case "delete":
					string cardName = args[1].GetType().Name;
					string recordId = string.Empty;
					if (args[1] is AbstractDomainObject)
					{
						PanCard card = PanCardStructure.GetCardByName(cardName);
						IObjectWrapper wrapper = new ObjectWrapper(args[1]);
						recordId = wrapper.GetPropertyValue(card.IdField.Name).ToString();
					}
					break;
                case "select":
                    LOG.Debug(args[1].ToString());
					break;
				default:
					LOG.Debug(args[1].ToString());
					break;
			}
			 // Proceed runs only after the switch, so an exception raised there, such as from a
			 // null second argument, keeps the target from running.
			 return invocation.Proceed(); 
		}
	}
}
