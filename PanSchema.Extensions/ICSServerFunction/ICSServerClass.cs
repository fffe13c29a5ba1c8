/*
 * Records a contract settlement request in C_ContractSettleLedger after checking it against the
 * contract's remaining amount. The public method runs the worker through ExecTx. The worker loads
 * the current settlement card, the contract account and its approval, then sums the payments
 * already in the ledger for the contract. It rejects over-limit or duplicate requests, marks the
 * account finished when this payment uses up the amount, and inserts one ledger row for the
 * current record.
 */
using System;
using System.Data;
using SelvaNo.Base;
using Nullables;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using AlveLix;
using AlveLix.DBOperation;
using PanServerExternalFunction;
using PanSchemaSimpleExpression;
namespace ICSServerFunction
{
    public class ICSServerClass : SyviVo
    {
        /// <summary>
        /// 合同履约台账写入
        /// </summary>
        public bool InsertContractSettleLedger()
        {
            // The ExecTx result is ignored and true is returned.
            RunServerFunction.DBFunction.ExecTx(delegate(object[] b)
            {
                return InsertContractSettleLedgerTrue();
            });
            return true;
        }
        /// <summary>
        /// 合同履约台账写入
        /// </summary>
        private bool InsertContractSettleLedgerTrue()
        {
            bool resultbool = true;
            DataTable dtNew = RunServerFunction.DBFunction.GetCardData(CardName, CurrentRecordID);
            DataTable dtold = RunServerFunction.DBFunction.GetCardData("C_ContractSettleLedger", "C_CONTRACTSETTLELEDGER.BillCode_xID=" + CurrentRecordID.ToString());
            C_CONTRACTACCOUNT contractaccount = (C_CONTRACTACCOUNT)RunServerFunction.DBFunction.Select("C_ContractAccount", Decimal.Parse(dtNew.Rows[0]["ContractCode_xID"].ToString()));
            // BillCode_xID.Value throws when the contract account has no approval linked.
            C_CONTRACTAPPROVAL contractapproval = (C_CONTRACTAPPROVAL)RunServerFunction.DBFunction.Select("C_ContractApproval", contractaccount.BillCode_xID.Value);

            string NVL = "isnull";
            if (RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                NVL = "nvl";

            // The sum covers settlement applies already entered in the ledger for this contract,
            // so it excludes the current request, which is inserted only at the end. isnull or nvl
            // turns an empty sum into 0.
            decimal paidtotalmoney = decimal.Parse((RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, "select  " + NVL + "(SUM(c.PAYMENTAMOUNT),0) from C_CONTRACTSETTLELEDGER a left join C_CONTRACTSETTLEAPPLY c on a.BILLCODE_XID = c.ID where a.CONTRACTCODE_xid =   " + dtNew.Rows[0]["contractcode_xid"].ToString())).ToString());
            decimal contractmoney = contractapproval.ContractAmount.Value;
            
            // An audited contract uses AuditMoney instead of ContractAmount, treating a missing
            // AuditMoney as 0.
            if (contractapproval.IsAudit == "Y")
            {
                contractmoney = (contractapproval.AuditMoney.HasValue ? contractapproval.AuditMoney.Value : 0);
            }

            if (contractapproval.IsOutline == "N")
            {
                // This check applies only when IsOutline is N. For example, with a contract of
                // 1000 and 600 already paid, a request of 500 exceeds the remaining 400 and
                // throws.
                if ((contractmoney - paidtotalmoney) < decimal.Parse(dtNew.Rows[0]["PaymentAmount"].ToString()))
                    throw new Exception("本次申请金额【" + dtNew.Rows[0]["PaymentAmount"].ToString() + "】大于合同剩余金额【" + (contractmoney - paidtotalmoney).ToString() + "】！");
            }

            string sql2 = "select id from C_CONTRACTACCOUNT where id=" + dtNew.Rows[0]["ContractCode_xID"].ToString();
            string mk;
            mk = RunServerFunction.DBFunction.ExecuteScalar(CommandType.Text, sql2).ToString();
            // A ledger row already pointing at this bill aborts the run before the account update
            // or the insert.
            if (dtold.Rows.Count > 0)
            {
                throw new Exception("当前单据履约历史已经存在，请检查台账数据表！");
            }

            // When the request uses up exactly the rest, for example 1000 - 600 - 400 = 0, the
            // account's IsEnd is set to Y. This runs whatever IsOutline holds.
            if ((contractmoney - paidtotalmoney - decimal.Parse(dtNew.Rows[0]["PaymentAmount"].ToString())) == 0)
            {
                C_CONTRACTACCOUNT contractcode = (C_CONTRACTACCOUNT)RunServerFunction.DBFunction.Select("C_ContractAccount", decimal.Parse(mk));
                contractcode.IsEnd = "Y";
                RunServerFunction.DBFunction.Update(contractcode);
            }

            DataRow contractsign = dtNew.Rows[0];
            C_CONTRACTSETTLELEDGER cont = new C_CONTRACTSETTLELEDGER();
            cont.BillCode_xID = CurrentRecordID;
            cont.ContractCode_xID = Decimal.Parse(contractsign["contractcode_xid"].ToString());
            cont.InsertTime = DateTime.Now;
            RunServerFunction.DBFunction.Insert(cont);

            return resultbool;
        }
    }
}
