/*
 * Serves POST endpoints over contract records. It issues yearly contract codes from a sequence
 * table and lists the settlement, change and renewal records of a contract whose approval workflow
 * has reached an End node. It also checks a renewal against global count and amount limits, writes
 * a text summary of what a change alters, totals paid and unpaid amounts, and reports whether a
 * payment clause is referenced. Most actions decrypt the incoming JObject, read one id, build SQL
 * text, and return a HybridDictionary or R carrying a "success" flag. No state is shared between
 * actions except the lock used for code generation.
 */
using Newtonsoft.Json.Linq;
using PanSchema.DomainObject;
using VelnoNor.Models;
using AlveLix;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;

namespace VelnoNor.Controllers
{
    public class PurContractController : BaseApiController
    {
        /// <summary>
        /// Shared by every request in this process so that reading a sequence value and
        /// incrementing it happen as one step; without it, two concurrent calls could read the same
        /// CURRENTNEXT and return the same code.
        /// </summary>
        private static readonly object contractCodeLock = new object();
        [System.Web.Http.HttpPost]
        public HybridDictionary CreateContractCode(JObject p)
        {
            // Parameters arrive encrypted and must be decrypted before any key can be read.
            p = DecryptoParam(p);
            p.TryGetValue("htlb", out JToken o);
            string type = o.ToObject<string>();
            // The prefix is the "htlb" value followed by the current four-digit year, so each type
            // starts a separate sequence row each year.
            string prefix = type + DateTime.Now.ToString("yyyy");
            HybridDictionary result = new HybridDictionary();
            string seq;
            lock (contractCodeLock)
            {
                // The value read before the increment is the one issued, and the stored value then
                // moves on for the next caller with the same prefix.
                seq = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select CURRENTNEXT from AD_SEQUENCE where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and prefix='" + prefix.Replace("'", "''") + "'").ToString();
                RunServerFunctionObject.DBFunction.ExecuteNonQuery(CommandType.Text, "update AD_SEQUENCE set CURRENTNEXT=CURRENTNEXT+1 where name='C_CONTRACTAPPROVAL_CONTRACTCODE' and prefix='" + prefix.Replace("'", "''") + "'");
            }
            result.Add("success", true);
            // The sequence number is zero-padded to at least four digits: 7 becomes "0007", while
            // 12345 stays "12345".
            result.Add("code", prefix + int.Parse(seq).ToString("0000"));
            return result;
        }
        [System.Web.Http.HttpPost]
        public HybridDictionary GetContractSettleList(JObject p)
        {
            HybridDictionary result = new HybridDictionary();
            p = DecryptoParam(p);
            p.TryGetValue("httzid", out JToken o);
            // The id is round-tripped through decimal.Parse, which throws on non-numeric input, so
            // only a number is concatenated into the SQL text.
            string httzID = decimal.Parse(o.ToObject<string>()).ToString();
            // The filters on b and c sit in the WHERE clause, so only applications whose workflow
            // record points to a node of type End are returned.
            string sql = @"select a.* from C_ContractSettleApply a
                            left join AD_CHECKDOC b on a.ID = b.DOCUMENTID
                            left join AD_NODE c on b.NEXTNODE_XID = c.id
                            where b.DOCTABLENAME = 'C_ContractSettleApply' and c.NODETYPE = 'End' and a.ContractCode_xID=" + httzID;
            var dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            ArrayList list = new ArrayList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // Each matched row is reloaded as a card by its id, and only the first row of that
                // card is read for the output fields.
                var dt1 = RunServerFunctionObject.DBFunction.GetCardData("C_ContractSettleApply", decimal.Parse(dt.Rows[i]["id"].ToString()));
                HybridDictionary hd1 = new HybridDictionary();
                var dr = dt1.Rows[0];
                hd1.Add("billcode", dr["billcode"].ToString());
                hd1.Add("createDate", dr["CreateDate"].ToDate("yyyy-MM-dd"));
                hd1.Add("contractCode", dr["ContractCode"].ToString());
                hd1.Add("amount", dr["ApplicationAmount"].ToString());
                hd1.Add("tkInfo", dr["PayClause"].ToString());
                list.Add(hd1);
            }
            result.Add("success", true);
            result.Add("list", list);
            return result;
        }
        [System.Web.Http.HttpPost]
        public HybridDictionary GetContractChangeList(JObject p)
        {
            HybridDictionary result = new HybridDictionary();
            p = DecryptoParam(p);
            p.TryGetValue("httzid", out JToken o);
            string httzID = decimal.Parse(o.ToObject<string>()).ToString();
            // Looks up the bill code of the approval that the contract account refers to through
            // BillCode_xid.
            string billcode = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, "select billcode from C_ContractApproval where id=(select BillCode_xid from C_ContractAccount where id=" + httzID + ")").ToString();
            // A bill code that already carries "-XD" is cut back to its first two dash-separated
            // parts, so "HT-001-XD2" becomes "HT-001" and the search below finds every "-XD"
            // record of the same base contract.
            if (billcode.IndexOf("-XD") > -1)
            {
                billcode = billcode.Split('-')[0] + "-" + billcode.Split('-')[1];
            }
            var dt2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from C_ContractApproval where billcode like '%" + billcode.Replace("'", "''") + "-XD%' order by id").Tables[0];

            string sql = "select a.* from C_ContractAlter a,ad_checkdoc b,ad_node c where a.id=b.documentid and b.doctype='合同变更补充修订' and b.nextnode_xid=c.id and c.nodetype='End' and a.OldContractCode_xid=" + httzID + " order by a.id";
            var dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            ArrayList list = new ArrayList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                HybridDictionary hd1 = new HybridDictionary();
                // Completed changes and "-XD" approvals are paired by position, both in id order;
                // when there are fewer approvals than changes, the "lsdh" and "lssj" fields are
                // empty strings.
                var dr2 = i < dt2.Rows.Count ? dt2.Rows[i] : null;
                var dr = dt.Rows[i];
                hd1.Add("bgdh", dr["billcode"].ToString());
                hd1.Add("bgsj", dr["CreateDate"].ToDate("yyyy-MM-dd"));
                hd1.Add("lsdh", dr2 == null ? "" : dr2["billcode"].ToString());
                hd1.Add("lssj", dr2 == null ? "" : dr2["CreateDate"].ToDate("yyyy-MM-dd"));
                list.Add(hd1);
            }
            result.Add("success", true);
            result.Add("list", list);
            return result;
        }

        [System.Web.Http.HttpPost]
        public HybridDictionary GetContractXQList(JObject p)
        {
            HybridDictionary result = new HybridDictionary();
            p = DecryptoParam(p);
            p.TryGetValue("httzid", out JToken o);
            string httzID = decimal.Parse(o.ToObject<string>()).ToString();
            // Joins completed renewal records of this contract to the new contract's approval, its
            // creator's user row and its department row, so names and ids come back together.
            string sql = @"select d.BillCode,d.CreateDate,d.CreateCode_xID,d.ContractDepartCode_xID,e.name CreateCode,f.name ContractDepartCode from C_ContractRenew a,ad_checkdoc b,ad_node c,C_ContractApproval d,d_user e,D_Organization f where a.id=b.documentid and b.doctype='合同续签' and b.nextnode_xid=c.id and c.nodetype='End' and a.OldContractCode_xid=" + httzID + " and a.NewContractCode=d.ContractCode and d.CreateCode_xID=e.id and d.ContractDepartCode_xID=f.id";
            var dt = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
            ArrayList list = new ArrayList();
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                HybridDictionary hd1 = new HybridDictionary();
                var dr = dt.Rows[i];
                hd1.Add("ContractCode", dr["BillCode"].ToString());
                hd1.Add("ContractDate", dr["CreateDate"].ToDate("yyyy-MM-dd"));
                hd1.Add("CreateMan", dr["CreateCode"].ToString());
                hd1.Add("CreateOrg", dr["ContractDepartCode"].ToString());
                hd1.Add("CreateMan_xID", dr["CreateCode_xID"].ToString());
                hd1.Add("CreateOrg_xID", dr["ContractDepartCode_xID"].ToString());
                list.Add(hd1);
            }
            result.Add("success", true);
            result.Add("list", list);
            return result;
        }

        [System.Web.Http.HttpPost]
        public HybridDictionary HTXQCheck(JObject p)
        {
            HybridDictionary result = new HybridDictionary();
            p = DecryptoParam(p);
            p.TryGetValue("htxqid", out JToken o);
            string htxqID = o.ToObject<string>();
            // Global control settings are taken from the first row of AD_OverallControl, and a
            // missing maximum count or amount is treated as 0.
            var dt3 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from AD_OverallControl").Tables[0];
            var drt = dt3.Rows[0];
            string IsCtlRenewCount = drt["IsCtlRenewCount"].ToString();
            string IsCtlRenewAmount = drt["IsCtlRenewAmount"].ToString();
            string MaxRenewCountStr = drt["MaxRenewCount"].ToString() == "" ? "0" : drt["MaxRenewCount"].ToString();
            // With count control on and MaxRenewCount at 0, the check "rows >= 0" always holds, so
            // every non-batch renewal is rejected.
            int MaxRenewCount = int.Parse(MaxRenewCountStr);
            decimal MaxRenewAmount = decimal.Parse(drt["MaxRenewAmount"].ToString() == "" ? "0" : drt["MaxRenewAmount"].ToString());
            var dt = RunServerFunctionObject.DBFunction.GetCardData("C_ContractRenew", decimal.Parse(htxqID));
            var dr = dt.Rows[0];
            string OldContractCode_xID = dr["OldContractCode_xID"].ToString();
            decimal ContractAmount = decimal.Parse(dr["ContractAmount"].ToString() == "" ? "0" : dr["ContractAmount"].ToString());
            string IsBatch = dr["IsBatch"].ToString();
            // Batch renewals skip both the count and the amount checks and always succeed.
            if (IsBatch == "Y")
            {
                result.Add("success", true);
                return result;
            }
            else
            {
                if (IsCtlRenewCount == "Y")
                {
                    // This is the same completed-renewal query as GetContractXQList, keyed on the
                    // old contract that this renewal points to.
                    string sql = @"select d.BillCode,d.CreateDate,d.CreateCode_xID,d.ContractDepartCode_xID,e.name CreateCode,f.name ContractDepartCode from C_ContractRenew a,ad_checkdoc b,ad_node c,C_ContractApproval d,d_user e,D_Organization f where a.id=b.documentid and b.doctype='合同续签' and b.nextnode_xid=c.id and c.nodetype='End' and a.OldContractCode_xid=" + OldContractCode_xID + " and a.NewContractCode=d.ContractCode and d.CreateCode_xID=e.id and d.ContractDepartCode_xID=f.id";
                    var dt1 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0];
                    int rows = dt1.Rows.Count;
                    // For example, with MaxRenewCount 3 and three completed renewals already
                    // recorded, the renewal is rejected with a message.
                    if (rows >= MaxRenewCount)
                    {
                        result.Add("success", false);
                        result.Add("msg", "该合同已超过最大可续签次数，不允许续签，请核对并确认相关信息！");
                        return result;
                    }
                }
                if (IsCtlRenewAmount == "Y")
                {
                    // Reads the original contract's amount and type name through the contract
                    // account, so the limit is measured against the approved amount.
                    string sql2 = @"select a.ContractAmount,c.CTypeName from C_ContractApproval a,C_ContractAccount b,C_ContractType c where a.id=b.BillCode_xID and a.ContractType_xID=c.id and b.id=" + OldContractCode_xID;
                    var dt2 = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql2).Tables[0];
                    decimal oldContractAmount = decimal.Parse(dt2.Rows[0]["ContractAmount"].ToString());
                    string CTypeName = dt2.Rows[0]["CTypeName"].ToString();
                    // The amount limit applies only when the original amount is positive and the
                    // contract type is not one of the two names excluded below.
                    if (oldContractAmount > 0)
                    {
                        if (CTypeName != "无费用合同" && CTypeName != "收款合同")
                        {
                            // MaxRenewAmount is a percentage. With an original amount of 1000 and
                            // a limit of 10, the ceiling is 1100: a renewal of 1100 passes and
                            // 1100.01 is rejected.
                            if (ContractAmount > oldContractAmount + oldContractAmount * (MaxRenewAmount / 100))
                            {
                                result.Add("success", false);
                                result.Add("msg", "合同续签金额不得上浮超过原合同的" + MaxRenewAmount + "%，请确认并修改！");
                                return result;
                            }
                        }
                    }
                }
                result.Add("success", true);
                return result;
            }
        }

        [System.Web.Http.HttpPost]
        public HybridDictionary GetContractChangeInfo(JObject p)
        {
            HybridDictionary result = new HybridDictionary();
            p = DecryptoParam(p);
            p.TryGetValue("id", out JToken o);
            decimal id = o.ToObject<decimal>();
            try
            {
                // Loads the change record, its contract account and the original approval in turn;
                // a null link makes .Value throw, and the catch below returns the exception
                // message.
                var CAL = (C_CONTRACTALTER)RunServerFunctionObject.DBFunction.Select("C_CONTRACTALTER", id);
                var CA = (C_CONTRACTACCOUNT)RunServerFunctionObject.DBFunction.Select("C_CONTRACTACCOUNT", CAL.OldContractCode_xID.Value);
                var CAP = (C_CONTRACTAPPROVAL)RunServerFunctionObject.DBFunction.Select("C_CONTRACTAPPROVAL", CA.BillCode_xID.Value);
                string AlterContent = "";
                // Each field that differs between the original approval and the change adds one
                // "original --> changed" line; fields that match add nothing.
                if (CAP.StartDate != CAL.StartDate)
                {
                    AlterContent = AlterContent + "原合同开始日期" + CAP.StartDate.ToString() + "-->变更后合同开始日期" + CAL.StartDate.ToString() + ";\r\n";
                }
                if (CAP.EndDate != CAL.EndDate)
                {
                    AlterContent = AlterContent + "原合同结束日期" + CAP.EndDate.ToString() + "-->变更后合同结束日期" + CAL.EndDate.ToString() + ";\r\n";
                }
                if (CAP.ContractAmount != CAL.ContractAmount)
                {
                    AlterContent = AlterContent + "原合同金额" + CAP.ContractAmount.Value.ToString("0.00") + "-->变更后合同金额" + CAL.ContractAmount.Value.ToString("0.00") + ";\r\n";
                }
                if (CAP.CapitalAmount != CAL.ContractAmountPNY)
                {
                    AlterContent = AlterContent + "原合同金额大写" + CAP.CapitalAmount + "-->变更后合同金额大写" + CAL.ContractAmountPNY + ";\r\n";
                }
                string ct = "";
                // dtPF holds the clauses as changed, and dtSM holds the original approval's
                // settlement clauses.
                var dtPF = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from C_ContractAlterPerformance where sheetpointer_xid=" + CAL.ID.ToString()).Tables[0];
                var dtSM = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, "select * from C_ContractSettleMoney where sheetpointer_xid=" + CAP.ID.ToString()).Tables[0];
                for (int i = 0; i < dtSM.Rows.Count; i++)
                {
                    string id1 = dtSM.Rows[i]["id"].ToString();
                    string PerformReason = dtSM.Rows[i]["PerformReason"].ToString();
                    string ApplyAmount = dtSM.Rows[i]["ApplyAmount"].ToString();
                    // A changed clause is matched to its original through oldtkid, using a
                    // DataTable filter expression.
                    var rows = dtPF.Select(" oldtkid=" + id1 + " ");
                    if (rows.Length != 0)
                    {
                        string content1 = PerformReason + ",条款金额" + ApplyAmount;
                        string content2 = rows[0]["PerformReason"].ToString() + ",条款金额" + rows[0]["ApplyAmount"].ToString();
                        // A clause is reported only when its reason or amount text differs.
                        // Originals with no match are reported as deleted, and clauses that exist
                        // only in the change are not listed, since the loop runs over originals.
                        if (content1 != content2)
                        {
                            ct = ct + content1 + "-->变更后内容：" + content2 + ";\r\n";
                        }
                    }
                    else
                    {
                        ct = ct + PerformReason + ",条款金额" + ApplyAmount + "-->变更后内容：该条款已删除;\r\n";
                    }
                }
                if (ct != "")
                {
                    AlterContent += "条款内容：\r\n";
                    AlterContent += ct;
                }
                // The summary is saved onto the change record, and the response carries only the
                // success flag.
                CAL.AlterContent = AlterContent;
                RunServerFunctionObject.DBFunction.Update(CAL);
                result.Add("success", true);
            }
            catch (Exception ex)
            {
                result.Add("success", false);
                result.Add("msg", ex.Message);
            }
            return result;
        }
        [DecryptoParam]
        [System.Web.Http.HttpPost]
        public R GetContractAmount(JObject obj)
        {
            // This action calls no DecryptoParam method and reads httzID straight from the body,
            // leaving parameter handling to the attribute.
            string httzID = obj["httzID"].ToString();
            C_CONTRACTACCOUNT ca = RunServerFunctionObject.DBFunction.SelectEntity<C_CONTRACTACCOUNT>(decimal.Parse(httzID));
            C_CONTRACTAPPROVAL ca1 = RunServerFunctionObject.DBFunction.SelectEntity<C_CONTRACTAPPROVAL>(ca.BillCode_xID.Value);
            // Sums ApplicationAmount over completed settlement applications as the paid amount
            // (yfje); the unpaid amount (wfje) is the approval's ContractAmount minus that sum.
            // For example, 10000 with settlements of 3000 and 2000 gives yfje 5000 and wfje 5000.
            string cssql = "select a.* from C_ContractSettleApply a,ad_checkdoc b,ad_node c where a.id=b.documentid and b.doctablename='C_ContractSettleApply' and b.nextnode_xid=c.id and c.nodetype='End' and a.ContractCode_xID=" + httzID;
            var csapp = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, cssql).Tables[0];
            decimal yfje = 0;
            for (int t = 0; t < csapp.Rows.Count; t++)
            {
                yfje = yfje + decimal.Parse(csapp.Rows[t]["ApplicationAmount"].ToString());
            }
            return R.Success().Put("yfje", yfje).Put("wfje", ca1.ContractAmount - (Nullables.NullableDecimal)yfje);
        }
        [DecryptoParam]
        [System.Web.Http.HttpPost]
        public R ContractChangeTKIsUse(JObject obj)
        {
            // The clause id is parsed as a decimal first, so only a number is placed in the count
            // query.
            string tkid = decimal.Parse(obj["tkid"].ToString()).ToString();
            string sql = "select count(1) from C_ContractSettleApply where PayClause_xID=" + tkid;
            string cont = RunServerFunctionObject.DBFunction.ExecuteScalar(CommandType.Text, sql).ToString();
            // The returned value is false when any settlement application references the clause
            // and true when none does.
            if (cont != "0")
            {
                return R.Success(false);
            }
            else
            {
                return R.Success(true);
            }
        }
    }

}
