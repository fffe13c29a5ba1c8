/*
 * Performs the post-audit step for a contract audit record. It reads the audit's applied amount
 * and contract reference, follows that reference into C_CONTRACTACCOUNT to find the approval
 * record, and marks that approval audited with the amount. DoBackAudit runs Delegate_DoBackAudit
 * through ExecTx and turns any failure into a logged, rethrown exception.
 */
using PanServerExternalFunction;
using AlveLix;
using AlveLix.DBOperation;
using AlveLix.LogHelper;
using System;
using System.Text;
using System.Data;

namespace govServerFunction
{
    public class CotractServerFunction : SyviVo
    {
        #region 后置审计处理
        /// <summary>
        /// 后置审计处理
        /// </summary>
        /// <returns></returns>
        public bool DoBackAudit()
        {
            try
            {
                RunServerFunction.DBFunction.ExecTx(new AlveLix.DBOperation.PanTransactionDelegate(
                    delegate(object[] p_Param)
                    {
                        return Delegate_DoBackAudit();
                    }), new object[] { });
            }
            catch (Exception ex)
            {
                // Failures, including the not-found cases below, are logged under the Material
                // category and rethrown with a prefixed message.
                TextLogger.WriteLog("Material", "合同后置审计失败(DoBackAudit)：" + ex.Message);
                throw new Exception("合同后置审计处理功能发生错误：" + ex.Message);
            }
            return true;
        }


        /// <summary>
        /// 更新合同审批的审计金额与标记
        /// </summary>
        /// <returns></returns>
        private bool Delegate_DoBackAudit()
        {
            // Reads the audit row for CurrentRecordID. ApplyAmount becomes AUDITMONEY, and
            // ContractCode_xID is used as the ID into C_CONTRACTACCOUNT.
            decimal currentActualAmount = 0;//审批金额
            string contractCodeRef = "";//合同审计使用合同编码
            //查询合同审计信息
            string sqlAudit = "select * from C_ContractAudit where ID=" + this.CurrentRecordID.ToString();
            DataTable dtAudit = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlAudit).Tables[0];
            if (dtAudit != null && dtAudit.Rows.Count > 0)
            {
                currentActualAmount = Convert.ToDecimal(dtAudit.Rows[0]["ApplyAmount"]);
                contractCodeRef = dtAudit.Rows[0]["ContractCode_xID"].ToString();
            }
            else
            {
                // A missing audit row stops the work with an exception before any update is
                // issued.
                throw new Exception("未查询到合同审计单据 " + this.CurrentRecordID.ToString() + " 的信息记录！");
            }

            StringBuilder sb_CommandText = new StringBuilder();

            //合同审批更新审核金额与标记
            string sqlApproval = "select * from C_CONTRACTACCOUNT where ID=" + contractCodeRef;
            DataTable dtApproval = RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, sqlApproval).Tables[0];
            if (dtApproval != null && dtApproval.Rows.Count > 0)
            {
                string approvalCodeRef = dtApproval.Rows[0]["BILLCODE_XID"].ToString();
                // Sets ISAUDIT='Y', ISBACKAUDIT='N' and AUDITMONEY on the approval whose ID is the
                // account row's BILLCODE_XID.
                string sqlAito = "update C_ContractApproval set ISAUDIT='Y',ISBACKAUDIT='N',AUDITMONEY=" + currentActualAmount.ToString() + " where ID=" + approvalCodeRef;
                sb_CommandText.Append(sqlAito);
            }
            else
            {
                throw new Exception("未查询到关联的合同审批单据 " + this.CurrentRecordID.ToString() + " 的信息！");
            }

            // When this line is reached, the builder holds exactly that one update, because the
            // else branch throws.
            if (sb_CommandText.Length > 0)
            {
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sb_CommandText.ToString());
            }

            return true;
        }
        #endregion
    }
}
