/*
 * Handles two server requests for system-generated notices. Each takes an XML request string and
 * returns, through its out parameter, an XML response carrying IsSuccess and Message attributes.
 * CreatePubNoticeData first purges unpublished system notices of the same document type left over
 * from earlier months. It then replaces any notice already tied to the same record, and finally
 * creates a new AD_NOTICE row with one AD_NOTICEPUBLISH child row. NoticeDataPublish later sets
 * that notice's Sign to Y by its id. Both methods return true whether or not an exception
 * occurred, so the caller learns the outcome only from IsSuccess.
 */
using System;
using System.Linq;
using System.Xml;
using System.Data;
using VelnoNor.ExpressionRun;
using PanServerExternalFunction;
using System.Collections.Specialized;
using AlveLix;
using VelnoNor.Core;
using VelnoNor.ExternalServiceInterface;
using PanSchema.DomainObject;
using VelnoNor;

namespace DalraRel
{
    /// <summary>
    /// 通知模块服务外部功能
    /// </summary>
    public class PubNoticeServerFunction : SyviVo
    {
        /// <summary>
        ///  生成公示类型的信息发布
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool CreatePubNoticeData(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            decimal Cid = 0;
            string strsql = string.Empty;
            // LoadXml runs before the try, so request text that is not well-formed XML throws to
            // the caller instead of producing an N response.
            requestdoc.LoadXml(requestxml);
            // The response defaults to success, and only the catch block replaces it.
            responsexml = GetResponse("Y", "");
            try
            {
                // SelectSingleNode with a bare name looks only at direct children of the root. A
                // missing element gives null, the InnerText access throws, and the catch answers
                // N.
                string DocType = requestdoc.DocumentElement.SelectSingleNode("DocType").InnerText;
                string DocID = requestdoc.DocumentElement.SelectSingleNode("DocID").InnerText;
                string UserID = requestdoc.DocumentElement.SelectSingleNode("UserID").InnerText;
                string DeptID = requestdoc.DocumentElement.SelectSingleNode("DeptID").InnerText;
                // An exception anywhere in this lookup chain, or a DocID that decimal.Parse
                // rejects, ends the method before any row is deleted.
                string cardName = base.RunServerFunction.CardFunction.GetReceiptTypeByDocType(DocType).Sheet.GetMainPartSheet().Card.Name;
                DataTable dt = base.RunServerFunction.DBFunction.GetCardData(cardName, decimal.Parse(DocID));

                DataSet ds;
                //防止多次审批，ID必须不能非主键
                ds = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from AD_NOTICE where SIGN='N' and OPERATIONDATE<DATEADD(MONTH,DATEDIFF(MONTH,0,GETDATE()),0)  and noticetype='系统公示' and DOCTYPE='"+SqlText(DocType)+"'");

                // This purge removes each system notice of this document type with SIGN='N' and an
                // OPERATIONDATE before midnight on the 1st of the current month. DATEADD(MONTH,
                // DATEDIFF(MONTH,0,GETDATE()),0) yields that first-of-month value. Its
                // AD_NOTICEPUBLISH rows are removed with it.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++) {
                        decimal idNotice = decimal.Parse(ds.Tables[0].Rows[j]["id"].ToString()); 
                        base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete  from AD_NOTICE where id =" + idNotice.ToString());
                        base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete  from AD_NOTICEPUBLISH where sheetpointer_xid =" + idNotice.ToString());
                    }
                       

                }
                // An existing notice for the same document type and record is replaced. Only the
                // first matching row is taken and deleted.
                ds = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from AD_NOTICE where doctype='" + SqlText(DocType) + "'   and RecordID=" + DocID);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    Cid = decimal.Parse(ds.Tables[0].Rows[0]["id"].ToString());
                    base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete  from AD_NOTICE where id =" + Cid.ToString());
                    base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete  from AD_NOTICEPUBLISH where sheetpointer_xid =" + Cid.ToString());
                    
                }
                NameValueCollection nvc = new NameValueCollection();
                // BeginDate is today and EndDate is seven days later, so a notice created on the
                // 25th of a 30-day month ends on the 2nd of the next month.
                string td = DateTime.Now.ToString("yyyy-MM-dd");
                string tw = DateTime.Now.AddDays(7).ToString("yyyy-MM-dd");

                nvc.Add("OperationDate", td);
                nvc.Add("PublishMan_xID", UserID.ToString());
                nvc.Add("Notice", "");
                // Sign starts as N. This is the state the purge query above matches and the state
                // NoticeDataPublish changes to Y.
                nvc.Add("Sign", "N");
                nvc.Add("BeginDate", td);
                nvc.Add("EndDate", tw);
                nvc.Add("Theme", "");
                nvc.Add("CreateBySystem", "Y");
                nvc.Add("RecordID", DocID);
                nvc.Add("NoticeType", "系统公示");
                nvc.Add("DocType", DocType);
                nvc.Add("NoticeOperator_xID", UserID.ToString());

                AbstractDomainObject ad = base.RunServerFunction.DBFunction.CreateSingle("AD_NOTICE", nvc);
                // The as-cast gives null if CreateSingle returns something other than AD_NOTICE,
                // and then reading ID throws into the catch.
                AD_NOTICE a_NOTICE=ad as AD_NOTICE;
                NameValueCollection nvc1 = new NameValueCollection();
                // The publish row links to the new notice through SheetPointer_xID, the same
                // column the deletes above match on. It is sent to all users with line number 10.
                nvc1.Add("SheetPointer_xID", a_NOTICE.ID.ToString());
                nvc1.Add("ToAllUser", "Y");
                nvc1.Add("LineNumber", "10");
                AbstractDomainObject ad1 = base.RunServerFunction.DBFunction.CreateSingle("AD_NOTICEPUBLISH", nvc1);
                return true;
            }
            catch (Exception ex)
            {
                // The inner exception's message comes first, then the outer one, separated by CR
                // LF.
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message);
                else
                    responsexml = GetResponse("N", ex.Message);
                // This path still returns true, and the failure is carried only in responsexml.
                return true;
            }

        }
        /// <summary>
        /// 公示发布
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool NoticeDataPublish(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            requestdoc.LoadXml(requestxml);
            responsexml = GetResponse("Y", "");
            try
            {
                // Here DocID is the AD_NOTICE id itself, not the record id stored in RecordID. The
                // update compares id with a quoted string literal.
                string DocID = requestdoc.DocumentElement.SelectSingleNode("DocID").InnerText;
                //更新新的标记
                base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_NOTICE set sign='Y' where id='" + SqlText(DocID) + "'");
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message);
                else
                    responsexml = GetResponse("N", ex.Message);
                return true;
            }

        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null stays null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds a Root element with IsSuccess and Message attributes through
        /// XmlOperateCollection.AddXmlAttribute. It returns the document's OuterXml, which includes
        /// the XML declaration.
        /// </summary>
        private string GetResponse(string result, string message)
        {
            XmlDocument docret = new XmlDocument();
            docret.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Root></Root>");
            XmlOperateCollection.AddXmlAttribute("IsSuccess", result, docret.DocumentElement, docret);
            XmlOperateCollection.AddXmlAttribute("Message", message, docret.DocumentElement, docret);
            return docret.OuterXml;
        }

    }
}
