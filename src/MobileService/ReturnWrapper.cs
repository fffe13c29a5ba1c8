/*
 * Wraps a result XML fragment in an envelope whose root Common element holds the fragment followed
 * by a Response element describing the outcome. WrapCommon takes the outcome from an optional
 * exception, and WrapCommon2 takes it from a flag plus a message. Each loads the same fixed root,
 * fills it, delegates to its buildResponse variant and serializes the whole document. Response
 * carries Code "00" for success or "01" for failure, Message and DetailMessage attributes, and an
 * empty ResponseMetaData child. For an exception, buildUserDefinedResponse picks the Message text
 * from the SQL Server error number when the exception is a SqlException.
 */
using System;
using System.Xml;
using System.Web;
using AlveLix;
using System.Data.SqlClient;

namespace MobileService
{
    public class ReturnWrapper
    {
        public string WrapCommon(string resultXml, Exception ex = null)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Common></Common>");
            // Assigning InnerXml replaces the root's children with the parsed fragment. resultXml
            // must therefore be well-formed XML content, or an XmlException is thrown before any
            // Response is built; null becomes an empty root.
            doc.DocumentElement.InnerXml = resultXml == null ? "" : resultXml;
            // Response is appended after the fragment, so it is always the last child of Common.
            buildResponse(ex, doc, doc.DocumentElement);
            string returnXml = doc.OuterXml;
            return returnXml;
        }

        /// <summary>
        /// 组织返回报文中包含Response节点的部分
        /// </summary>
        /// <param name="XMLDoc">挂载目标</param>
        public static void buildResponse(Exception ex, XmlDocument XMLDoc, XmlNode ParentNode)
        {
            // Every attribute below is set on this new Response element, not on ParentNode.
            XmlNode nParentNode = XmlOperateCollection.AddXmlChildNode("Response", ParentNode, XMLDoc);
            if (ex == null)
            {
                XmlOperateCollection.AddXmlAttribute("Code", "00", nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("Message", "成功", nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("DetailMessage", string.Empty, nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlChildNode("ResponseMetaData", nParentNode, XMLDoc);

            }
            else
            {
                XmlOperateCollection.AddXmlAttribute("Code", "01", nParentNode, XMLDoc);
                // No Message attribute is written here; buildUserDefinedResponse adds it
                // afterwards. On failure the attribute order is therefore Code, DetailMessage,
                // Message, and DetailMessage carries the raw exception text.
                XmlOperateCollection.AddXmlAttribute("DetailMessage", ex.Message, nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlChildNode("ResponseMetaData", nParentNode, XMLDoc);

                buildUserDefinedResponse(ex, XMLDoc, nParentNode);
                String UserName = HttpContext.Current.Session == null ? "" : (String)HttpContext.Current.Session["User"];
            }

        }

        public string WrapCommon2(bool success, string msg, string resultXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Common></Common>");
            doc.DocumentElement.InnerXml = resultXml == null ? "" : resultXml;
            buildResponse2(success, msg, doc, doc.DocumentElement);
            string returnXml = doc.OuterXml;
            return returnXml;
        }

        /// <summary>
        /// 组织返回报文中包含Response节点的部分
        /// </summary>
        /// <param name="XMLDoc">挂载目标</param>
        public static void buildResponse2(bool success, string msg, XmlDocument XMLDoc, XmlNode ParentNode)
        {
            XmlNode nParentNode = XmlOperateCollection.AddXmlChildNode("Response", ParentNode, XMLDoc);
            if (success == true)
            {
                XmlOperateCollection.AddXmlAttribute("Code", "00", nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("Message", msg, nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("DetailMessage", string.Empty, nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlChildNode("ResponseMetaData", nParentNode, XMLDoc);

            }
            else
            {
                XmlOperateCollection.AddXmlAttribute("Code", "01", nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlAttribute("Message", msg, nParentNode, XMLDoc);
                // On failure the same msg fills both Message and DetailMessage.
                XmlOperateCollection.AddXmlAttribute("DetailMessage", msg, nParentNode, XMLDoc);
                XmlOperateCollection.AddXmlChildNode("ResponseMetaData", nParentNode, XMLDoc);
                String UserName = HttpContext.Current.Session == null ? "" : (String)HttpContext.Current.Session["User"];
            }

        }

        public static void buildUserDefinedResponse(Exception ex, XmlDocument XMLDoc, XmlNode ResponseNode)
        {
            try
            {
                // A non-SqlException makes this cast throw InvalidCastException, which the catch
                // below turns into the generic failure message. A null ex casts to null and takes
                // the else branch.
                SqlException se = (SqlException)ex;
                if (se != null && se.Errors.Count > 0)
                {
                    // Only the first error in the collection decides the message. For example, an
                    // exception whose first error is 2601 gets the duplicate-key text whatever
                    // errors follow it.
                    switch (se.Errors[0].Number)
                    {
                        case 102: // 非法语法
                        case 109: // Insert语句语法错误:VALUES()
                        case 110: // 只有Insert语句的VALUES子句能包含子查询
                        case 120: // 选择列表/组中的列无效,因为没有包含在聚合函数或者GROUP BY中
                        case 121: // 整数上下文中含有非法字段
                        case 156: // 关键字不正确. 指出SQL语句中缺少关键字/SQL关键字不能作为标识
                        case 207: // 指定的字段不正确
                        case 319: // 关键字 'with' 附近有语法错误
                        case 325: // 在SQL语句中以数字开始的字符串不是有效的标识符
                        case 1018: // 动态连接的东西够不成一个有效语句
                        case 1035: // 只有数据操作可以用CONTAINSTABLE
                        case 2209: // 说指定的列模糊不清
                        case 4843: // 向UNIQUEIDENTIFIER类型的字段插入数据时，所提供的字符串不是有效的UNIQUEIDENTIFIER类型
                        case 4845:
                            XmlOperateCollection.AddXmlAttribute("Message", "操作后台数据库语法错误,请联系后台管理员", ResponseNode, XMLDoc);
                            break;
                        case 2601:// 重复键的行，不能在唯一索引中插入重复键
                            XmlOperateCollection.AddXmlAttribute("Message", "不能在具有唯一索引 '%2!' 的对象 '%1!' 中插入重复键的行", ResponseNode, XMLDoc);
                            break;
                        case 515:// 条数据必须含有某个空的字段,比如主键含有NULL
                            XmlOperateCollection.AddXmlAttribute("Message", "数据完整性错误(不能将值 NULL 插入列 '%1!'，表 '%2!'；列不允许有空值。%3! 失败。) ", ResponseNode, XMLDoc);
                            break;
                        // Lock-resource shortage (1204) and deadlock (1205) both map to the same
                        // busy, try-again-later text.
                        case 1204:// 资源不足
                            XmlOperateCollection.AddXmlAttribute("Message", "系统忙,请稍后再试", ResponseNode, XMLDoc);
                            break;
                        case 1205:// 死锁
                            XmlOperateCollection.AddXmlAttribute("Message", "系统忙,请稍后再试", ResponseNode, XMLDoc);
                            break;
                        // Any error number not listed above gets the generic database-exception
                        // text.
                        default:
                            XmlOperateCollection.AddXmlAttribute("Message", "操作后台数据库异常,请联系后台管理员", ResponseNode, XMLDoc);
                            break;
                    }
                }
                else
                {
                    // Reached for a SqlException whose Errors collection is empty.
                    XmlOperateCollection.AddXmlAttribute("Message", "失败", ResponseNode, XMLDoc);
                }
            }
            catch (Exception)
            {
                XmlOperateCollection.AddXmlAttribute("Message", "失败", ResponseNode, XMLDoc);
            }
        }
    }
}
