/*
 * Sends one document's voucher to an external HTTP service and records the outcome. SendData2GA
 * skips documents whose stored header already carries result flag 0. Otherwise it runs the
 * base-class steps to build the header and lines, validates them with ContentIsTrue, converts them
 * to the JSON voucher shape, posts it, and writes the service's errorCode and message back onto
 * the header through UpdateResult. GetConfigs must run before SendData because it fills the
 * serviceUrl field that SendData posts to. Outcomes are reported through Message and the
 * responseXml text, not through the return value or thrown exceptions.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PanSchema.DomainObject;
using AlveLix;
using LogHelper = AlveLix.LogHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace ExternalServerFunction
{
    public class GA_ExternalServer : ExternalServerBase
    {

        /// <summary>
        /// Always returns true; callers read the JSON text in responseXml and Message. Flag 3 marks
        /// local failures from validation or exceptions. After a completed call the service's own
        /// errorCode is stored, so a 0 from the service makes later calls for this document stop at
        /// the check below.
        /// </summary>
        public bool SendData2GA(string doctype, string docid,ref string responseXml)
        {
            try
            {
                #region 检查接口是否已经成功
                // A document counts as already sent when any header row for it has RESFLAG 0; such
                // documents are neither rebuilt nor resent.
                object oNum = RunServerFunction.DBFunction.ExecuteScalar(System.Data.CommandType.Text,
                    "  select COUNT(*) from RATE_PORTUP where RESFLAG='0' and DOCTYPE='" + EscapeSql(doctype) + "' and DOCID='" + EscapeSql(docid) + "'  ");
                LogHelper.TextLogger.WriteLog("solvera", "sql"+string.Format("{0},{1},",doctype,docid));
                if (oNum != null && int.Parse(oNum.ToString()) > 0)
                {
                    Message = "凭证之前已经调用成功！";
                    LogHelper.TextLogger.WriteLog("solvera", "凭证之前已经调用成功，直接返回！" + string.Format("{0},{1},", doctype, docid));
                    responseXml = GetRefJson("0", Message);
                    return true;
                }
                #endregion

                // Exceptions from these build steps reach the outer catch with the 002 label; if
                // no header was stored, the UpdateResult there may match no rows.
                System.Data.DataTable dtinfo = GetDocInfo(doctype, docid);

                System.Data.DataRow config = GetSendDataConfig(doctype, dtinfo);

                PanSchema.DomainObject.RATE_PORTUP head = CreateSendHeader(config, docid, doctype);

                List<PanSchema.DomainObject.RATE_PORTUPL> details = CreateSendDetails(head, config);

                // A non-empty string lists every failed check. The header and lines stay stored
                // with flag 3, and nothing is sent.
                string errorSource = ContentIsTrue(head, details);
                if (errorSource.Length > 0)
                {
                    LogHelper.TextLogger.WriteLog("solvera", "验证未通过003：" + string.Format("{0},{1},", doctype, docid) + errorSource);
                    UpdateResult(doctype, docid, "3", "验证未通过003：" + errorSource);
                    Message = "验证未通过003：" + errorSource;
                    responseXml = GetRefJson("3", Message);
                    return true;
                }
                // Fills serviceUrl as a side effect, so it has to come before SendData.
                VoucherParam argParam = GetConfigs(ref serviceUrl);
                try
                {
                    string sendData = this.Convert2GAInfo(head, details, argParam);
                    LogHelper.TextLogger.WriteLog("solvera", "发送数据：" + sendData);
                    // responseXml receives the raw reply, which must be JSON with errorCode and
                    // errorString members. A non-JSON reply or a missing member throws and ends in
                    // the inner catch, which replaces responseXml with a flag 3 reply.
                    string senddataResult=SendData(sendData);
                    responseXml=senddataResult;
                    JObject result = (JObject)JsonConvert.DeserializeObject(senddataResult);
                    string errorCode = result["errorCode"].ToString();
                    string errorString = result["errorString"].ToString();
                    Message = string.Format("{0}- {1} ", errorCode, errorString);
                    UpdateResult(doctype, docid, errorCode, Message);
                }
                catch (Exception ex)
                {
                    // Failures while converting, posting or parsing are stored with flag 3 and the
                    // 001 label, apart from the 002 label used for failures while building the
                    // data.
                    LogHelper.TextLogger.WriteLog("solvera", "异常001：" + string.Format("{0},{1},", doctype, docid) + ex.Message + ex.StackTrace);
                    UpdateResult(doctype, docid, "3", "异常001：" + ex.Message);
                    Message = "异常001：" + ex.Message;

                    responseXml = GetRefJson("3", Message);
                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.TextLogger.WriteLog("solvera", "异常002：" + string.Format("{0},{1},", doctype, docid) + ex.Message + ex.StackTrace);
                UpdateResult(doctype, docid, "3", "异常002：" + ex.Message);
                Message = "异常002：" + ex.Message;
                responseXml = GetRefJson("3", Message);
                return true;
            }
        }

        /// <summary>
        /// errorCode is inserted unquoted, so it must be numeric text for the JSON to be valid.
        /// errorString gets a full-width stop appended and is then escaped and quoted by
        /// JsonConvert.ToString: ("3","x") gives {"errorCode":3,"errorString":"x。"}.
        /// </summary>
        public string GetRefJson(string errorCode,string errorString)
        {
            return "{\"errorCode\":" + errorCode + ",\"errorString\":" + JsonConvert.ToString(errorString + "。") + "}";
        }

        /// <summary>
        /// Returns an empty string when everything passes. Otherwise it joins one message per
        /// failed check: header fields first, then per-line checks, then one message for each of
        /// the types budge, cost and acc (compared case-insensitively) that has no line. Lines of
        /// any other type are checked but count toward none of the three.
        /// </summary>
        public string ContentIsTrue(PanSchema.DomainObject.RATE_PORTUP head, List<PanSchema.DomainObject.RATE_PORTUPL> items)
        {
            string erroritem = "";
            if (string.IsNullOrEmpty(head.BusinessID))
            {
                erroritem += "业务ID为空！";
            }
            if (string.IsNullOrEmpty(head.BusinessCode))
            {
                erroritem += "业务编码为空！";
            }
            if (string.IsNullOrEmpty(head.CostCode))
            {
                erroritem += "费用编码为空！";
            }
            if (string.IsNullOrEmpty(head.CostName))
            {
                erroritem += "费用名称为空！";
            }
            if (string.IsNullOrEmpty(head.DocType))
            {
                erroritem += "单据类型为空！";
            }
            if (string.IsNullOrEmpty(head.DocId))
            {
                erroritem += "业务ID为空！";
            }
            // Null and zero totals are both rejected, and Convert2GAInfo relies on that when it
            // reads TotalAmount.Value.
            if (head.TotalAmount == null || head.TotalAmount == 0)
            {
                erroritem += "金额为0！";
            }
            if (string.IsNullOrEmpty(head.TypeCode))
            {
                erroritem += "单据编码为空！";
            }
            if (string.IsNullOrEmpty(head.TypeName))
            {
                erroritem += "单据名称为空！";
            }
            if (string.IsNullOrEmpty(head.UnitCode))
            {
                erroritem += "业务部门编码为空！";
            }
            if (string.IsNullOrEmpty(head.UnitName))
            {
                erroritem += "业务部门为空！";
            }
            bool hasbudget = false, hasaccounts = false, hascost = false;
            foreach (PanSchema.DomainObject.RATE_PORTUPL item in items)
            {
                if (string.IsNullOrEmpty(item.DetailID))
                {
                    erroritem += item.DetailType + "明细单据ID为空！";
                }
                if (string.IsNullOrEmpty(item.DetailCode))
                {
                    erroritem = erroritem + item.DetailType + "明细单据编码为空！";
                }
                if (item.Amount == null || item.Amount == 0)
                {
                    erroritem = erroritem + item.DetailType + "明细金额为0！";
                }
                if (item.DetailType.ToLower() == "budge")
                {
                    hasbudget = true;
                }
                else if (item.DetailType.ToLower() == "cost")
                {
                    hascost = true;
                }
                else if (item.DetailType.ToLower() == "acc")
                {
                    hasaccounts = true;
                }
            }
            if (!hasbudget)
            {
                erroritem += "预算明细为0条！";
            }
            if (!hascost)
            {
                erroritem += "费用明细为0条！";
            }
            if (!hasaccounts)
            {
                erroritem += "结算明细为0条！";
            }
            return erroritem;
        }
        /// <summary>
        /// Writes the flag and message to every header row for the document; single quotes in the
        /// message are doubled the same way EscapeSql does it.
        /// </summary>
        public void UpdateResult(string doctype, string docid, string errorCode, string errorString)
        {
            RunServerFunction.DBFunction.ExecuteNonQuery(System.Data.CommandType.Text,
                "  UPDATE RATE_PORTUP set RESFLAG='" + EscapeSql(errorCode) + "',ERRORMES='" + errorString.Replace("'", "''") + "'  where  " +
                "DOCTYPE='" + EscapeSql(doctype) + "' and DOCID='" + EscapeSql(docid) + "'  ");
        }

        

        /// <summary>
        /// Set by GetConfigs through its ref parameter and read by SendData; it stays empty until
        /// GetConfigs has run on this instance.
        /// </summary>
        private string serviceUrl = "";

        /// <summary>
        /// Maps the header to one VoucherHeader and each line to a VoucherItem, wraps them with
        /// param in a single VoucherData inside VoucherInfo, and serializes with Json.NET. Budget
        /// and cost lines never set PayAmount or NoPayAmount, so those are set to 0 on the line
        /// objects themselves before being copied.
        /// </summary>
        private string Convert2GAInfo(PanSchema.DomainObject.RATE_PORTUP head, List<PanSchema.DomainObject.RATE_PORTUPL> items, VoucherParam param)
        {
            VoucherInfo voucher = new VoucherInfo();

            List<VoucherData> voucherDatas = new List<VoucherData>();

            VoucherData voucherData = new VoucherData();

            VoucherHeader voucherHeader = new VoucherHeader();

            voucherHeader.F_NKID = head.BusinessID;
            voucherHeader.F_NKBH = head.BusinessCode;
            voucherHeader.F_YWLX = head.TypeCode;
            voucherHeader.F_YWLXMC = head.TypeName;
            voucherHeader.F_FYBH = head.CostCode;
            voucherHeader.F_FYMC = head.CostName;
            voucherHeader.F_CODE = head.UnitCode;
            voucherHeader.UnitName = head.UnitName;
            voucherHeader.F_ZJE = head.TotalAmount.Value;
            voucherHeader.F_ZY = head.Notes;
            // CreateSendHeader always sets CreateDate, so Value is present; the date is sent as
            // eight digits: year, month, day.
            voucherHeader.F_YWRQ = head.CreateDate.Value.ToString("yyyyMMdd");
            voucherHeader.F_ZDBH = head.CreatorCode;
            voucherHeader.F_ZDXM = head.CreatorName;

            List<VoucherItem> voucherItems = new List<VoucherItem>();

            foreach (PanSchema.DomainObject.RATE_PORTUPL item in items)
            {
                VoucherItem voucherItem = new VoucherItem();
                voucherItem.F_FLID = item.DetailID;
                voucherItem.F_FLBH = item.DetailCode;
                voucherItem.F_FLLX = item.DetailType;
                voucherItem.F_YSND = item.BudgeYear;
                voucherItem.F_YSBH = item.BudgeCode;
                voucherItem.F_XMBH = item.BudgeProjectCode;
                voucherItem.F_XMMC = item.BudgeProjectName;
                voucherItem.F_ZJBH = item.FundUseCode;
                voucherItem.F_ZJMC = item.FundUseName;
                voucherItem.F_ZJLY = item.FundFromName;
                voucherItem.F_XMLB = item.FCostsItemCode;
                voucherItem.F_XMLBM = item.FCostsItemName;
                voucherItem.F_GNKMBH = item.FsubjectCode;
                voucherItem.F_GNKMMC = item.FsubjectName;
                voucherItem.F_JJKMBH = item.EsubjectCode;
                voucherItem.F_JJKMMC = item.EsubjectName;
                voucherItem.F_BMBH = item.DepartCode;
                voucherItem.F_BMMC = item.DepartName;
                voucherItem.F_LXBH = item.DepartType;
                voucherItem.F_RYBH = item.PersonalCode;
                voucherItem.F_RYMC = item.PersonalName;
                voucherItem.F_GWKH = item.Businesscard;
                voucherItem.F_SFHK = item.IsPayBack;
                voucherItem.F_JSFS = item.AccountsCode;
                voucherItem.F_JSFSMC = item.AccountsName;
                voucherItem.F_DW_BH = item.CompanyCode;
                voucherItem.F_DW_MC = item.CompanyName;
                voucherItem.F_JE = item.Amount.Value;
                if (item.PayAmount == null)
                {
                    item.PayAmount = 0;
                }
                if (item.NoPayAmount == null)
                {
                    item.NoPayAmount = 0;
                }
                voucherItem.F_YHJE = item.PayAmount.Value;
                voucherItem.F_WHJE = item.NoPayAmount.Value;
                voucherItems.Add(voucherItem);

            }
            voucherData.CurrentRow = voucherHeader;
            voucherData.NKJKMX = voucherItems;
            voucherDatas.Add(voucherData);

            voucher.Param = param;
            voucher.Data = voucherDatas;

            return JsonConvert.SerializeObject(voucher);
        }
        /// <summary>
        /// Posts the JSON as UTF-8 to serviceUrl and returns the whole response body as text.
        /// </summary>
        private string SendData(string senddata)
        {

            #region 配置文件读取超时时间
            //超时时间    
            string file = AppDomain.CurrentDomain.BaseDirectory + "PlugIn//" + "ExternalServerFunction" + "//" + "Configs.xml";
            // The timeout comes from a Configs.xml under the application base directory, not the
            // file GetConfigs reads. Config/TimeOut holds seconds: 30 becomes 30000 milliseconds
            // for HttpWebRequest.Timeout. A missing element throws NullReferenceException, and a
            // non-integer value throws FormatException.
            XDocument xDoc = XDocument.Load(file);
            XElement xRoot = xDoc.Root;
            XElement xConfig = xRoot.Element("Config");
            XElement xTimeOut = xConfig.Element("TimeOut");
            string timeout = (int.Parse(xTimeOut.Value) * 1000).ToString();
            LogHelper.TextLogger.WriteLog("solvera", "timeout：" + timeout);
            #endregion
            Uri postUri = new Uri(serviceUrl);
            System.Net.HttpWebRequest req = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(postUri);
            req.ContentType = "application/json";
            req.Method = "POST";
            req.Timeout = int.Parse(timeout);
            using (System.IO.Stream reqStream = req.GetRequestStream())
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(senddata.ToString());
                reqStream.Write(bytes, 0, bytes.Length);
            }

            string rebackval = "";
            // GetResponse throws WebException on error status codes and timeouts, and
            // SendData2GA's inner catch records that with flag 3.
            System.Net.HttpWebResponse res = (System.Net.HttpWebResponse)req.GetResponse();
            using (System.IO.StreamReader sr = new System.IO.StreamReader(res.GetResponseStream()))
            {
                rebackval = sr.ReadToEnd();
            }
            LogHelper.TextLogger.WriteLog("solvera", "接口返回数据结果：" + rebackval);
            return rebackval;
        }



        /// <summary>
        /// Reads the service URL into url and the voucher parameters from Configs.xml in the
        /// project public path. Each value is the first element with that name anywhere in the
        /// file; a missing element makes SelectSingleNode return null, so InnerText throws.
        /// </summary>
        public VoucherParam GetConfigs(ref string url)
        {
            string f = System.IO.Path.Combine(PanEnvironment.ProjectPublicPath, "Configs.xml");

            if (!System.IO.File.Exists(f)) { throw new Exception("配置文件Configs.xml不存在！路径：" + f); }

            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities the file refers
            // to.
            doc.XmlResolver = null;
            doc.Load(f);

            url = doc.SelectSingleNode("//Url").InnerText;

            VoucherParam argParam = new VoucherParam();

            argParam.envRoot = new EnvRoot()
            {
                DataBaseName = doc.SelectSingleNode("//DataBaseName").InnerText,
                DBNO = doc.SelectSingleNode("//DBNO").InnerText
            };
            argParam.paramRoot = new ParamRoot()
            {
                F_GUID = doc.SelectSingleNode("//F_GUID").InnerText
            };
            return argParam;

        }




    }
}
