/*
 * Keeps the IsSelected flag on C_ContractAccount rows in step with warranty applications that
 * reference a contract. After insert and after update, it sets the flag to "Y" on all account rows
 * whose BILLCODE_XID equals the application's ContractCode_XID. Before update and before delete,
 * it sets the flag back to "N". Each hook reads the stored application again, so the before-hooks
 * see the old contract and the after-hooks see the new one. Errors are caught into Message and
 * reported as false.
 */
namespace ValteRen
{
    using System;
    using System.Data;
    using VelnoNor.Attributes;
    using PanSchema.DomainObject;
    using AlveLix;
    using PanServerExternalFunction;

    [ValteRenClass("C_ContractWarrantyApply")]
    public class C_ContractWarrantyApply :SyviVo
    {

        /// <summary>
        /// 新增后执行
        /// </summary>
        /// <returns></returns>
        public bool AfterInsert()
        {
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                // The contract id is compared as a quoted string, with quotes doubled by
                // SqlText.Escape.
                string ContractCode_XID = dr["ContractCode_XID"].ToString();
                string sql="update C_ContractAccount set IsSelected='Y' where BILLCODE_XID='" + SqlText.Escape(ContractCode_XID) + "'";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    sql = "update C_ContractAccount set IsSelected='Y' where BILLCODE_XID = '" + SqlText.Escape(ContractCode_XID) + "'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text,sql);
                return true;
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 修改之前执行
        /// </summary>
        /// <returns></returns>
        public bool BeforeUpdate()
        {
            try
            {
                // Read before the change is written, so this clears the flag on the contract the
                // application pointed to until now. AfterUpdate then sets it on the contract it
                // points to afterwards; e.g. switching from contract 7 to 9 leaves 7 at N and 9 at
                // Y.
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string ContractCode_XID = dr["ContractCode_XID"].ToString();
                string sql="update C_ContractAccount set IsSelected='N' where BILLCODE_XID='" + SqlText.Escape(ContractCode_XID) + "'";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    sql = "update C_ContractAccount set IsSelected='N' where BILLCODE_XID = '" + SqlText.Escape(ContractCode_XID) + "'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// 修改后执行
        /// </summary>
        /// <returns></returns>
        public bool AfterUpdate()
        {

            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string ContractCode_XID = dr["ContractCode_XID"].ToString();
                string sql="update C_ContractAccount set IsSelected='Y' where BILLCODE_XID='" + SqlText.Escape(ContractCode_XID) + "'";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    sql = "update C_ContractAccount set IsSelected='Y' where BILLCODE_XID = '" + SqlText.Escape(ContractCode_XID) + "'";
                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception ex)
            {

                this.Message = ex.Message;
                return false;
            }
        }


        /// <summary>
        /// 删除之前执行
        /// </summary>
        /// <returns></returns>
        public bool BeforeDelete()
        {
            try
            {
                // Runs while the application row can still be read, so its contract id is
                // available for clearing the flag.
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string ContractCode_XID = dr["ContractCode_XID"].ToString();
                string sql="update C_ContractAccount set IsSelected='N' where BILLCODE_XID='" + SqlText.Escape(ContractCode_XID) + "'";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    sql = "update C_ContractAccount set IsSelected='N' where BILLCODE_XID = '" + SqlText.Escape(ContractCode_XID) + "'";

                this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                return true;
            }
            catch (Exception ex)
            {

                this.Message = ex.Message;
                return false;
            }
        }
    }
}
