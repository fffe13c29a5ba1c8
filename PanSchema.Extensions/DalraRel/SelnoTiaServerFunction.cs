/*
 * Server functions for payment rows keyed by budget code and bill code. Each one parses an XML
 * request and returns, through its out parameter, a Root element with IsSuccess, Message and
 * PaidAmount attributes. In Rate_FundAgeAccount, InsertFKTZ writes a pending row with Status N.
 * FQFKAccountOver sets rows to Y by bill code, and FQFKAccountDel deletes them. GetFKLSData copies
 * the Y rows of one budget code into Rate_FundAgeHistory under a sheet id and totals their
 * amounts, while IsHaveFkOn reports whether an N row exists. InsertJZFK creates Rate_FundAccount
 * rows, JZFKLogUpdate and JZFKLogDel link and unlink them to a document through DOCID and ISPAID,
 * and JZFKCheckMap tests whether a named table holds a bill code.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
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
    /// 计提付款服务外部功能
    /// </summary>
    public class SelnoTiaServerFunction : SyviVo
    {
        /// <summary>
        /// 根据预算单号获取计提单层代码
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool GetFKLSData(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            decimal paidAmount = 0;
            string strsql = string.Empty;
            // LoadXml is outside the try, so a malformed request throws to the caller. No default
            // response is set here, so both the success path and the catch assign one.
            requestdoc.LoadXml(requestxml);
            try
            {
                // All five elements must be present, since a missing one makes InnerText throw and
                // the catch answers N with PaidAmount 0.
                string BudgetCode = requestdoc.DocumentElement.SelectSingleNode("BudgetCode").InnerText;
                string BudgetName = requestdoc.DocumentElement.SelectSingleNode("BudgetName").InnerText;
                string BillCode = requestdoc.DocumentElement.SelectSingleNode("BillCode").InnerText;
                string UserID = requestdoc.DocumentElement.SelectSingleNode("UserID").InnerText;
                string sheetpointer_xid = requestdoc.DocumentElement.SelectSingleNode("ID").InnerText;
                string strTableName = "Rate_FundAgeAccount";
                DataSet ds;
                // 删除原有付款履历表
                base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "delete from Rate_FundAgeHistory where SheetPointer_xID='" + SqlText(sheetpointer_xid) + "'");
                // Only settled (Status='Y') payment rows of the budget code are copied. Pending N
                // rows are ignored.
                ds = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_FundAgeAccount where Status='Y' and BudgetCode='" + SqlText(BudgetCode) + "'");

                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0) {
                    for (int j = 0; j < ds.Tables[0].Rows.Count; j++)
                    {
                        NameValueCollection nvc = new NameValueCollection();
                        // The line number is the 1-based row index with a 0 appended: rows 1, 2
                        // and 12 get 10, 20 and 120.
                        string LineNumber=(j+1).ToString()+"0";
                        nvc.Add("BillCode", ds.Tables[0].Rows[j]["BillCode"].ToString());
                        nvc.Add("CreateMan_xID", ds.Tables[0].Rows[j]["CreateMan_xID"].ToString());
                        nvc.Add("PayDate", ds.Tables[0].Rows[j]["PayDate"].ToString());
                        nvc.Add("PaymentAmount", ds.Tables[0].Rows[j]["PaymentAmount"].ToString());
                        // Every history row points at the sheet id taken from the request's ID
                        // element.
                        nvc.Add("SheetPointer_xID", sheetpointer_xid.ToString());
                        nvc.Add("LineNumber", LineNumber);
                        AbstractDomainObject ad = base.RunServerFunction.DBFunction.CreateSingle("Rate_FundAgeHistory", nvc);
                        // The total is accumulated from the string form of each PaymentAmount. A
                        // DBNull amount becomes an empty string, which makes Convert.ToDecimal
                        // throw, and the catch then responds N with PaidAmount 0.
                        paidAmount += System.Convert.ToDecimal(ds.Tables[0].Rows[j]["PaymentAmount"].ToString());
                    }
                }

                // PaidAmount carries the sum, e.g. rows of 100.50 and 200 give 300.50. With no
                // matching rows it stays 0 while IsSuccess is still Y.
                responsexml = GetResponse("Y", "", paidAmount);
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }

        /// <summary>
        /// 查询计提有无付款
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool IsHaveFkOn(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            requestdoc.LoadXml(requestxml);
            try
            {
                string BudgetCode = requestdoc.DocumentElement.SelectSingleNode("BudgetCode").InnerText;
                DataSet ds;
                // This looks only for pending (Status='N') rows of the budget code.
                ds = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Rate_FundAgeAccount where Status='N' and BudgetCode='" + SqlText(BudgetCode) + "'");

                // If a pending row exists, the response is Y and the method returns true. If none
                // exists, it is N and false, the only false return in this class. An exception
                // also gives N but returns true, so only the return value tells none found apart
                // from failed.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    responsexml = GetResponse("Y", "", 0);
                    return true;
                }
                else
                {
                    responsexml = GetResponse("N", "", 0);
                    return false;
                }
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }
        }
        /// <summary>
        /// 将库中没有应付对象的计提插入到应付中
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool InsertFKTZ(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            string strsql = string.Empty;
            requestdoc.LoadXml(requestxml);
            try
            {
                string BudgetCode = requestdoc.DocumentElement.SelectSingleNode("BudgetCode").InnerText;
                string DocType = requestdoc.DocumentElement.SelectSingleNode("DocType").InnerText;
                string BillCode = requestdoc.DocumentElement.SelectSingleNode("BillCode").InnerText;
                string UserID = requestdoc.DocumentElement.SelectSingleNode("UserID").InnerText;
                string PayDate = requestdoc.DocumentElement.SelectSingleNode("PayDate").InnerText;
                string PaymentAmount = requestdoc.DocumentElement.SelectSingleNode("PaymentAmount").InnerText;
                // An empty PayDate is replaced with the current time in yyyy-MM-dd HH:mm:ss, the
                // same layout used for InsertDate below.
                if (PayDate == "")
                    PayDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Existing pending rows of the budget code are deleted before the insert, so each
                // call leaves just its own new N row for that code. Rows already set to Y are
                // kept.
                base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete  from Rate_FundAgeAccount where STATUS='N' and BUDGETCODE ='" + SqlText(BudgetCode) + "'");
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("BillCode", BillCode.ToString());
                nvc.Add("CreateMan_xID", UserID.ToString());
                nvc.Add("PayDate", PayDate);
                nvc.Add("PaymentAmount", PaymentAmount.ToString());
                nvc.Add("InsertDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                nvc.Add("BudgetDocType", DocType);
                nvc.Add("BudgetCode", BudgetCode);
                // New rows start pending. FQFKAccountOver later sets them to Y by bill code, and
                // only then does GetFKLSData pick them up.
                nvc.Add("Status", "N");
                AbstractDomainObject ad = base.RunServerFunction.DBFunction.CreateSingle("Rate_FundAgeAccount", nvc);
                responsexml = GetResponse("Y", "", 0);
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }

        /// <summary>
        /// 付款计提删除删除应付数据
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool FQFKAccountDel(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            string strsql = string.Empty;
            requestdoc.LoadXml(requestxml);
            // The response defaults to Y, and only the catch replaces it.
            responsexml = GetResponse("Y", "", 0);
            try
            {
                string BillCode = requestdoc.DocumentElement.SelectSingleNode("BillCode").InnerText;
                // Deletes every row carrying this bill code, whatever its Status.
                base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete Rate_FundAgeAccount  where BillCode='" + SqlText(BillCode) + "' ");
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }

        /// <summary>
        /// 付款计提结束时将应付数据状态置为Y
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool FQFKAccountOver(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            string strsql = string.Empty;
            requestdoc.LoadXml(requestxml);
            responsexml = GetResponse("Y", "", 0);
            try
            {
                string BillCode = requestdoc.DocumentElement.SelectSingleNode("BillCode").InnerText;
                // Settles every row of this bill code. This moves them out of IsHaveFkOn's N query
                // and into GetFKLSData's Y query.
                base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update  Rate_FundAgeAccount set status='Y'  where BillCode='" + SqlText(BillCode) + "' ");
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }

        /// <summary>
        /// 将检查不通过结果插入计提日志表Rate_FundAccount
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool InsertJZFK(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            string strsql = string.Empty;
            requestdoc.LoadXml(requestxml);
            responsexml = GetResponse("Y", "", 0);
            try
            {
                // The value stored as BudgetCode is read from the request's BillCode element.
                string BudgetCode = requestdoc.DocumentElement.SelectSingleNode("BillCode").InnerText;
                string DocType = requestdoc.DocumentElement.SelectSingleNode("DocType").InnerText;
                // Any earlier row for this code is removed first, so after a call the code has a
                // single Rate_FundAccount row, unpaid and with no DOCID.
                base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "delete  from Rate_FundAccount where BUDGETCODE ='" + SqlText(BudgetCode) + "'");
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("InsertDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                nvc.Add("BudgetDoctype", DocType);
                nvc.Add("BudgetCode", BudgetCode);
                nvc.Add("IsPaid", "N");
                AbstractDomainObject ad = base.RunServerFunction.DBFunction.CreateSingle("Rate_FundAccount", nvc);
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }
        /// <summary>
        /// 更新计提日志表
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool JZFKLogUpdate(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            string strsql = string.Empty;
            requestdoc.LoadXml(requestxml);
            responsexml = GetResponse("Y", "", 0);
            try
            {
                // The BillCode element is read as a decimal document id. Non-numeric text throws
                // into the catch before any update runs.
                decimal DocID = System.Convert.ToDecimal(requestdoc.DocumentElement.SelectSingleNode("BillCode").InnerText);
                string DocType = requestdoc.DocumentElement.SelectSingleNode("DocType").InnerText;
                string BudgetCode = requestdoc.DocumentElement.SelectSingleNode("BudgetCode").InnerText;
                // BudgetCode is a comma-separated list that is not trimmed, so "A, B" yields "A"
                // and " B". The method first resets every row linked to this document, then links
                // each listed code. Because the reset comes first, codes dropped from the list
                // lose their link.
                string[] codes=BudgetCode.Split(','); 
                //清除原有标记
                base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_FundAccount set DOCID=NULL,ISPAID='N' where DOCID="+DocID.ToString());
                //更新新的标记
                for (int i = 0; i < codes.Length; i++)
                {
                    // Each code is updated on its own. A code with no matching row changes
                    // nothing, and a code already linked to another document is moved to this one.
                    base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_FundAccount set DOCID="+DocID.ToString()+",ISPAID='Y' where BUDGETDOCTYPE='"+SqlText(DocType)+"' and BUDGETCODE='"+SqlText(codes[i])+"'");
                }
                
                return true;
            }
            catch (Exception ex)   
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }

        /// <summary>
        /// 更新计提日志表
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool JZFKLogDel(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            string strsql = string.Empty;
            requestdoc.LoadXml(requestxml);
            responsexml = GetResponse("Y", "", 0);
            try
            {
                // The document id must parse as a decimal, or the catch answers N before any row
                // changes. The clearing below matches only by doc type and code.
                decimal DocID = System.Convert.ToDecimal(requestdoc.DocumentElement.SelectSingleNode("BillCode").InnerText);
                string DocType = requestdoc.DocumentElement.SelectSingleNode("DocType").InnerText;
                string BudgetCode = requestdoc.DocumentElement.SelectSingleNode("BudgetCode").InnerText;
                // Split on commas without trimming, as in JZFKLogUpdate, so the codes must match
                // the stored values exactly.
                string[] codes = BudgetCode.Split(',');
 
                //清除标记
                for (int i = 0; i < codes.Length; i++)
                {
                    // Each listed code is unlinked and marked unpaid, even when it is linked to a
                    // different document.
                    base.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update Rate_FundAccount set DOCID=NULL,ISPAID='N' where BUDGETDOCTYPE='" + SqlText(DocType) + "' and BUDGETCODE='" + SqlText(codes[i]) + "'");
                }

                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }

        /// <summary>
        /// 校验检查日志是否存在单号
        /// </summary>
        /// <param name="requestxml"></param>
        /// <param name="responsexml"></param>
        /// <returns></returns>
        public bool JZFKCheckMap(string requestxml, out string responsexml)
        {
            XmlDocument requestdoc = new XmlDocument();
            string strsql = string.Empty;
            requestdoc.LoadXml(requestxml);
            responsexml = GetResponse("Y", "", 0);
            try
            {
                string tbName = requestdoc.DocumentElement.SelectSingleNode("tbName").InnerText;
                string BudgetCode = requestdoc.DocumentElement.SelectSingleNode("BudgetCode").InnerText;
                // A table name cannot be passed as an SQL parameter, so it is limited to letters,
                // digits, underscores and dots. A null, empty or non-matching name answers N
                // without querying.
                if (!Regex.IsMatch(tbName ?? "", "^[A-Za-z0-9_.]+$"))
                {
                    responsexml = GetResponse("N", "", 0);
                    return true;
                }
                // BudgetCode is compared with the billcode column of the chosen table.
                string sql="select * from "+tbName+" where billcode='"+SqlText(BudgetCode)+"'";
                DataSet ds;
                ds = base.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text,sql);

                // The response is Y when any row matches and N otherwise. The method returns true
                // in both cases.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    responsexml = GetResponse("Y", "", 0);
                }
                else
                {
                    responsexml = GetResponse("N", "", 0);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex.InnerException!=null)
                    responsexml = GetResponse("N", ex.InnerException.Message+"\r\n"+ex.Message, 0);
                else
                    responsexml = GetResponse("N", ex.Message, 0);
                return true;
            }

        }

        /// <summary>
        /// Doubles each single quote for use inside a quoted SQL literal, e.g. a'b becomes a''b.
        /// Null passes through unchanged.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Adds PaidAmount beside IsSuccess and Message. Only GetFKLSData's success path passes a
        /// value other than 0.
        /// </summary>
        private string GetResponse(string result, string message, decimal paidAmount)
        {
            XmlDocument docret = new XmlDocument();
            docret.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><Root></Root>");
            XmlOperateCollection.AddXmlAttribute("IsSuccess", result, docret.DocumentElement, docret);
            XmlOperateCollection.AddXmlAttribute("Message", message, docret.DocumentElement, docret);
            XmlOperateCollection.AddXmlAttribute("PaidAmount", paidAmount, docret.DocumentElement, docret);
            return docret.OuterXml;
        }

    }
}
