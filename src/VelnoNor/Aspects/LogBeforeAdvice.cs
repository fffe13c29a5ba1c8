/*
 * Writes an operation log entry before each advised data-access call unless
 * PanEnvironment.LogStyle is "none". Before takes the caller's IP and user from a PanSession in
 * the first argument. It then picks a case by exact method name: writes are logged with the domain
 * class name and record id, while queries and procedure runs are logged with the text of the
 * second argument. Only the "log4net" style emits entries here, at Fatal level. Errors raised
 * inside the switch are logged instead of propagated.
 */
using System;
using System.Reflection;
using Spring.Aop;
using Common.Logging;

using VelnoNor.Core;
using AlveLix;
using SelvaNo.Base;
using SelvaNo;
using VelnoNor.DAL;
using Spring.Objects;
using Spring.Context;
using Spring.Context.Support;
using Nullables;

namespace VelnoNor.Aspects
{
    public class LogBeforeAdvice : IMethodBeforeAdvice
    {
        public const int DETAIL_MAX_LENGTH = 500;
        //操作系统日志
        private static readonly ILog LOG = LogManager.GetLogger("LogBeforeAdvice");

        public void Before(MethodInfo method, object[] args, object target)
        {
            #region         /*DataBase 模式*/
            if (PanEnvironment.LogStyle != "none")
            {
                string methodNameLower = method.Name;
                string operateIp = "";
                // These defaults stay in the entry when the first argument is not a PanSession: an
                // empty IP and a single-space user.
                string operateUser = " ";
                string operateCardID = "";
                string operateCardName = "";
                NullableDecimal recTime = 1;
                PanSession session = null;

                if (args[0] != null && args[0] is PanSession)
                {
                    session = args[0] as PanSession;
                    operateIp = session.Ip;
                    operateUser = session.User;
                }

                try
                {
                    //操作参数
                    switch (methodNameLower)
                    {
                        // Matching is exact and case-sensitive; names not listed, such as get or
                        // selectPro, produce no entry.
                        case "update":
                        case "insert":
                        case "delete":
                            // The runtime class name is used as the card name, and the card's
                            // IdField names the property ObjectWrapper reads. A failed lookup or
                            // property read lands in the catch and leaves no entry.
                            string cardName = args[1].GetType().Name;
                            string recordId = string.Empty;
                            // For any other argument type recordId stays empty, so the entry ends
                            // with "id:".
                            if (args[1] is AbstractDomainObject)
                            {
                                PanCard card = PanCardStructure.GetCardByName(cardName);
                                IObjectWrapper wrapper = new ObjectWrapper(args[1]);
                                recordId = wrapper.GetPropertyValue(card.IdField.Name).ToString();
                            }
                            operateCardID = recordId;
                            operateCardName = cardName;
                            // Writes are logged whatever the session's IsLogUser flag is, e.g. an
                            // insert gives "Operate Record:<ip> <user> insert <class name>
                            // id:<id>".
                            if (PanEnvironment.LogStyle == "log4net")
                            {
                                LOG.Fatal("Operate Record:" + operateIp + " " + operateUser + " " + methodNameLower + " " + operateCardName + " id:" + operateCardID);
                            }
                            break;
                        // Query, SQL and procedure calls share one rule: they are logged only
                        // under the log4net style, and only when a session exists whose IsLogUser
                        // is exactly "Y". The second argument's ToString supplies the detail.
                        case "select":
                        case "selectScalar":
                        case "selectSql":
                        case "RunProcedure":

                        case "exec_sql":
                        case "exec_sqlwithParam":
                        case "exec_sp":
                            //Log4net 系统操作查询日志
                            if (PanEnvironment.LogStyle == "log4net" && session != null && session.IsLogUser == "Y")
                            {
                                LOG.Fatal("Operate Record:" + operateIp + " " + operateUser + " " + methodNameLower + " " + args[1].ToString());
                            }
                            break;
                        // Same condition as the query group, written as nested checks.
                        case "exec_spwithhibernate":
                            //Log4net 系统操作查询日志 
                            if (PanEnvironment.LogStyle == "log4net")
                            {
                                if (session != null && session.IsLogUser == "Y")
                                {
                                    LOG.Fatal("Operate Record:" + operateIp + " " + operateUser + " " + methodNameLower + " " + args[1].ToString());
                                }
                            }
                            break;
                    }

                }
                catch (Exception ex)
                {
                    // Catching here keeps a logging failure from surfacing as an exception of the
                    // advised call, since an exception from before-advice would stop the target.
                    LOG.Error("Log Error---" + methodNameLower + "---" + ex.ToString());
                }
            }

            #endregion
        }
    }
}
