/*
 * Writes the attachment count of the current document into its main table's Attacher field, as a
 * plugin function. The public method runs the worker inside a database transaction, logs any
 * failure and rethrows it with a wrapped message. The worker reads the inherited DocType and
 * CurrentRecordID.
 */
using System;
using System.Data;
using System.Linq;

using PanServerExternalFunction;
using AlveLix;
using AlveLix.LogHelper;

using SelvaNo.Base;

using AlveLix.DBOperation;

namespace govServerFunction
{
    /// <summary>
    /// 内置常规逻辑执行类
    /// </summary>
    [PanPluginClassAttr]
    public class AttacherServerFunction : SyviVo
    {

        #region 附件张数相关逻辑
        /// <summary>
        /// 更新附件数量值到附件张数字段
        /// </summary>
        [PanPlugInFunctionAttr("更新单据附件数量值到附件张数", "支出管理")]
        public bool UpdateAttacherCountToDocField()
        {
            try
            {
                // The transaction's return value is ignored, so the method returns true whenever
                // nothing throws.
                RunServerFunction.DBFunction.ExecTx(delegate(object[] ParObjs)
                {
                    return Delegate_UpdateAttacherCountToDocField();

                }, new object[] {});

            }
            catch (Exception exp)
            {
                TextLogger.WriteLog("AttacherServerFunction", "UpdateAttacherCountToDocField：" + exp.Message);
                throw new Exception("更新附件数量值到单据附件张数字段失败：" + exp.Message);
            }

            return true;
        }

        private bool Delegate_UpdateAttacherCountToDocField()
        {
            // Without a document type or with a negative record id, nothing is updated and true is
            // returned. Zero still counts as a record id.
            if (DocType == null || CurrentRecordID < 0)
            {
                return true;
            }
           
            PanReceiptType mainReceiptType = RunServerFunction.CardFunction.GetReceiptTypeByDocType(DocType);
            string cardName = mainReceiptType.Sheet.GetMainPartSheet().Card.Name;
            PanCardField cardField = mainReceiptType.Sheet.GetMainPartSheet().Card.GetFieldByName("Attacher");
            if (cardField != null)
            {
                // Only rows with SystemUpload='N' and Discard='N' count. For example, card Exp,
                // record 12, with three such rows, gets Attacher=3.
                string strQueryCnt = "select count(id) from Attacher where SystemUpload='N' and Discard='N' and CardName='" + (cardName ?? string.Empty).Replace("'", "''") + "' and RecordID=" + CurrentRecordID.ToString();
                // The count runs as a subquery, so counting and updating happen in one statement.
                string strUpdateAttacher = "update " + cardName + " set Attacher=(" + strQueryCnt + ") where id=" + CurrentRecordID.ToString();
                RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, strUpdateAttacher);
            }
            else
            {
                throw new Exception("当前单据主表 " + DocType + " 不包含附件张数字段 Attacher 定义");
            }

            return true;
        }
        #endregion
    }
}
