/*
 * Pushes the counterparty contact and bank details of a contract renewal onto the Pur_GoveSupplier
 * row with the same name after each insert or update. It never creates a supplier: when no name
 * matches, the update touches no rows and the hook still returns true. Both hooks read the saved
 * record again, build one UPDATE with the current time as UpdateSuuTime, switch to a to_date form
 * on Oracle, and return false with Message set if anything throws.
 */
namespace ValteRen
{
    using System;
    using System.Data;
    using VelnoNor.Attributes;
    using PanSchema.DomainObject;
    using AlveLix;
    using PanServerExternalFunction;

    [ValteRenClass("C_ContractRenew")]
    public class C_ContractRenew :SyviVo
    {

        /// <summary>
        /// 新增后执行
        /// </summary>
        /// <returns></returns>
        public bool AfterInsert()
        {

            try
            {
                // A missing record makes Rows[0] throw, ending in false; DBNull fields become
                // empty strings.
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string OppositeComName = dr["OppositeComName"].ToString();
                string OppositeMan = dr["OppositeMan"].ToString();
                string OppositeComAddress = dr["OppositeComAddress"].ToString();
                string OppositeTele = dr["OppositeTele"].ToString();
                string OppositeComBank = dr["OppositeComBank"].ToString();
                string OppositeComBankNo = dr["OppositeComBankNo"].ToString();       
                    // Every supplier named OppositeComName is updated, and the affected row count
                    // is not checked.
                    string sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where Name='" + SqlText.Escape(OppositeComName) + "'";
                    // On Oracle the timestamp text is converted with to_date and the mask
                    // yyyy-mm-dd HH24:MI:SS, which matches the .NET format string.
                    if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd HH24:MI:SS') where Name='" + SqlText.Escape(OppositeComName) + "'";
                    }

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

            // Same statement as AfterInsert, so each edit to the renewal overwrites the supplier
            // again with the latest values.
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string OppositeComName = dr["OppositeComName"].ToString();
                string OppositeMan = dr["OppositeMan"].ToString();
                string OppositeComAddress = dr["OppositeComAddress"].ToString();
                string OppositeTele = dr["OppositeTele"].ToString();
                string OppositeComBank = dr["OppositeComBank"].ToString();
                string OppositeComBankNo = dr["OppositeComBankNo"].ToString();

                string sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where Name='" + SqlText.Escape(OppositeComName) + "'";
                if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                {
                    sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd HH24:MI:SS') where Name='" + SqlText.Escape(OppositeComName) + "'";
                }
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
