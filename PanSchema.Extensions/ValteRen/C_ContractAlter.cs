/*
 * Copies a contract alteration's counterparty details into the Pur_GoveSupplier master after every
 * insert or update of the alteration. The saved row is read again and the counterparty is matched
 * to suppliers by name. A match gets its contact person, address, phone, bank and bank number
 * overwritten and UpdateSuuTime stamped. No match creates a new supplier with a generated code.
 * AfterInsert and AfterUpdate do the same work, and any exception is caught, its text stored in
 * Message, and false returned.
 */
namespace ValteRen
{
    using System;
    using System.Data;
    using VelnoNor.Attributes;
    using PanSchema.DomainObject;
    using AlveLix;
    using VelnoNor.Core;
    using PanServerExternalFunction;
    using Nullables;

    [ValteRenClass("C_ContractAlter")]
    public class C_ContractAlter :SyviVo
    {

   
        /// <summary>
        /// 新增后执行
        /// </summary>
        /// <returns></returns>
        public bool AfterInsert()
        {
            // Returns true after either the update or the insert, and false with Message set if
            // anything throws, such as when the record row is missing.
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                // DBNull columns become empty strings through ToString, so a blank counterparty
                // name is looked up as name=''.
                string OppositeComName = dr["OppositeComName"].ToString();
                string OppositeMan = dr["OppositeMan"].ToString();
                string OppositeComAddress = dr["OppositeComAddress"].ToString();
                string OppositeTele = dr["OppositeTele"].ToString();
                string OppositeComBank = dr["OppositeComBank"].ToString();
                string OppositeComBankNo = dr["OppositeComBankNo"].ToString();
                // The filter is passed as a text condition, with single quotes doubled by
                // SqlText.Escape.
                DataTable dt = this.RunServerFunction.DBFunction.GetCardData("Pur_GoveSupplier", "Pur_GoveSupplier.name='" + SqlText.Escape(OppositeComName) + "'");
                if (dt.Rows.Count > 0)
                {
                    // Matches by Name, so every supplier row with that name receives the same
                    // values; the timestamp is written as a text literal in yyyy-MM-dd HH:mm:ss
                    // form.
                    string sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where Name='" + SqlText.Escape(OppositeComName) + "'";
                    // On Oracle the same statement wraps the timestamp in to_date with a mask
                    // matching the .NET format, so the text is converted to a date explicitly.
                    if (this.RunServerFunction.SystemFunction.DBType==PanDataBaseType.Oracle)
                    {
                        sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd HH24:MI:SS') where Name='" + SqlText.Escape(OppositeComName) + "'";
                    }

                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                }
                else
                {
                    // The code comes from GetSequence for the CODE column of PUR_GOVESUPPLIER, and
                    // the new row is stamped with InsertSuuTime instead of UpdateSuuTime.
                    string code = this.RunServerFunction.DBFunction.GetSequence("PUR_GOVESUPPLIER", "CODE", "S", "");
                    PanSchema.DomainObject.PUR_GOVESUPPLIER tmp = new PanSchema.DomainObject.PUR_GOVESUPPLIER();
                    tmp.BankName = OppositeComBank;
                    tmp.BankNo = OppositeComBankNo;
                    tmp.Code = code;
                    tmp.Invalid = "N";
                    tmp.Name= OppositeComName;
                    tmp.OppositeComAddress = OppositeComAddress;
                    tmp.OppositeMan = OppositeMan;
                    tmp.OppositeTele = OppositeTele;
                    tmp.InsertSuuTime = (NullableDateTime)DateTime.Now;
                    this.RunServerFunction.DBFunction.Insert(tmp);
                }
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

            // Identical to AfterInsert, so a counterparty renamed on edit creates another supplier
            // instead of renaming the old one.
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string OppositeComName= dr["OppositeComName"].ToString();
                string OppositeMan= dr["OppositeMan"].ToString();
                string OppositeComAddress= dr["OppositeComAddress"].ToString();
                string OppositeTele= dr["OppositeTele"].ToString();
                string OppositeComBank= dr["OppositeComBank"].ToString();
                string OppositeComBankNo = dr["OppositeComBankNo"].ToString();                
                DataTable dt = this.RunServerFunction.DBFunction.GetCardData("Pur_GoveSupplier", "Pur_GoveSupplier.name='" + SqlText.Escape(OppositeComName) + "'");
                if (dt.Rows.Count > 0)
                {
                    string sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where Name='" + SqlText.Escape(OppositeComName) + "'";
                    if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                    {
                        sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd HH24:MI:SS') where Name='" + SqlText.Escape(OppositeComName) + "'";
                    }
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                }
                else
                {
                    string code = this.RunServerFunction.DBFunction.GetSequence("PUR_GOVESUPPLIER", "CODE", "S", "");
                    PanSchema.DomainObject.PUR_GOVESUPPLIER tmp = new PanSchema.DomainObject.PUR_GOVESUPPLIER();
                    tmp.BankName = OppositeComBank;
                    tmp.BankNo = OppositeComBankNo;
                    tmp.Code = code;
                    tmp.Invalid = "N";
                    tmp.Name = OppositeComName;
                    tmp.OppositeComAddress = OppositeComAddress;
                    tmp.OppositeMan = OppositeMan;
                    tmp.OppositeTele = OppositeTele;
                    tmp.InsertSuuTime = (NullableDateTime)DateTime.Now;
                    this.RunServerFunction.DBFunction.Insert(tmp);
                }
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
