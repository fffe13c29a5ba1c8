/*
 * Maintains supplier and clinical-trial project master data from a contract approval record after
 * it is saved. After an insert, the approval either creates a new Pur_GoveSupplier row and writes
 * its ID back into the approval (when IsNewSupplier is "Y"), or refreshes the selected supplier's
 * contact and bank fields by ID. It then creates a D_SYProject row when IsNewLCProject is "Y".
 * After an update, the supplier referenced by ID is refreshed and, for a new supplier, also
 * renamed. Duplicate names or codes raise an exception with a user message, and every exception
 * ends as Message plus a false return.
 */
namespace ValteRen
{
    using System;
    using System.Data;
    using VelnoNor.Attributes;
    using PanSchema.DomainObject;
    using AlveLix;
    using PanServerExternalFunction;
    using Nullables;
    using VelnoNor.Core;
    [ValteRenClass("C_ContractApproval")]
    public class C_ContractApproval : SyviVo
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
                // Holds the supplier ID, not a name; DBNull reads as an empty string.
                string OppositeComName = dr["OppositeComName_xID"].ToString();
                string OppositeMan = dr["OppositeMan"].ToString();
                string OppositeComAddress = dr["OppositeComAddress"].ToString();
                string OppositeTele = dr["OppositeTele"].ToString();
                string OppositeComBank = dr["OppositeComBank"].ToString();
                string OppositeComBankNo = dr["OppositeComBankNo"].ToString();
                string NewSupplier = dr["NewSupplier"].ToString();
                string IsNewSupplier = dr["IsNewSupplier"].ToString();
                if (IsNewSupplier == "Y")
                {
                    // Rejects the request when a supplier with the new name already exists; the
                    // exception text asks the user to untick the new-information option and pick
                    // the existing unit instead.
                    DataTable dt0 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from Pur_GoveSupplier where name='" + SqlText.Escape(NewSupplier) + "'").Tables[0];
                    if (dt0.Rows.Count > 0)
                    {
                        throw new Exception("单位已存在，无法新增，请将“是否新增信息”对勾去掉后，直接选择单位信息即可！");
                    }
                    string code = this.RunServerFunction.DBFunction.GetSequence("PUR_GOVESUPPLIER", "CODE", "S", "");
                    PanSchema.DomainObject.PUR_GOVESUPPLIER tmp = new PanSchema.DomainObject.PUR_GOVESUPPLIER();
                    tmp.BankName = OppositeComBank;
                    tmp.BankNo = OppositeComBankNo;
                    tmp.Code = code;
                    tmp.Invalid = "N";
                    tmp.Name = NewSupplier;
                    tmp.OppositeComAddress = OppositeComAddress;
                    tmp.OppositeMan = OppositeMan;
                    tmp.OppositeTele = OppositeTele;
                    tmp.InsertSuuTime = (Nullables.NullableDateTime)DateTime.Now;
                    // Insert returns the stored object, whose ID is the one newly assigned.
                    PanSchema.DomainObject.PUR_GOVESUPPLIER newsubplierid = (PanSchema.DomainObject.PUR_GOVESUPPLIER)this.RunServerFunction.DBFunction.Insert(tmp);

                    //维护单位id信息
                    PanSchema.DomainObject.C_CONTRACTAPPROVAL t = (PanSchema.DomainObject.C_CONTRACTAPPROVAL)this.RunServerFunction.DBFunction.Select(this.CardName, this.CurrentRecordID);
                    // The approval row is loaded through Select and updated so its
                    // OppositeComName_xID points at the new supplier; a later AfterUpdate relies
                    // on this ID to reach the same supplier row.
                    t.OppositeComName_xID = newsubplierid.ID;
                    this.RunServerFunction.DBFunction.Update(t);
                }
                else
                {
                    // Without a selected supplier there is nothing to refresh.
                    if (OppositeComName != "")
                    {
                        // Matched by ID, so only one supplier row changes; the Oracle form below
                        // differs only in wrapping the timestamp in to_date.
                        string sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where id=" + OppositeComName;
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                            sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd HH24:MI:SS') where id=" + OppositeComName;

                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    }

                }
        
                // The project step runs after the supplier step on both branches, so the supplier
                // changes have already been issued if the project check below throws.
                string IsNewLCProject = dr["IsNewLCProject"].ToString();
                string ClinicalName = dr["ClinicalName"].ToString();
                string ClinicalCode = dr["ClinicalCode_insert"].ToString();
                string ClinicalChargerCode = dr["ClinicalChargerCode_xID"].ToString();
                string IsTranche = dr["IsTranche"].ToString();
                if (IsNewLCProject == "Y")
                {
                    // Any project with Invalid='N' that shares either the name or the code blocks
                    // creation; the message asks the user to untick the first-contract option and
                    // select the existing project.
                    DataTable dt1 = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select * from D_SYProject where (ProjectName='"+SqlText.Escape(ClinicalName)+"' or PROJECTCODE='"+SqlText.Escape(ClinicalCode)+"') and Invalid='N'").Tables[0];
                    if (dt1.Rows.Count > 0)
                    {
                        throw new Exception("临床试验项目名称或编码已存在，无法新增，请将“首次签订合同”对勾去掉后，直接选项目信息即可！");
                    }
                    string code = this.RunServerFunction.DBFunction.GetSequence("D_SYPROJECT", "PROJECTCODE", "SY", "");
                    PanSchema.DomainObject.D_SYPROJECT tmp = new PanSchema.DomainObject.D_SYPROJECT();
                    // decimal.Parse throws on an empty or non-numeric charger ID, which returns
                    // false with the parse error as Message.
                    tmp.ChargerName_xID = decimal.Parse(ClinicalChargerCode);
                    tmp.Invalid = "N";
                    tmp.ProjectCode = ClinicalCode;                  
                    tmp.ProjectName = ClinicalName;
                    tmp.IsTranche = IsTranche;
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

            // Only refreshes supplier data, and does nothing when no supplier ID is set; project
            // fields are not touched on update.
            try
            {
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string OppositeComName = dr["OppositeComName_xID"].ToString();
                if (OppositeComName != "")
                {
                    string OppositeMan = dr["OppositeMan"].ToString();
                    string OppositeComAddress = dr["OppositeComAddress"].ToString();
                    string OppositeTele = dr["OppositeTele"].ToString();
                    string OppositeComBank = dr["OppositeComBank"].ToString();
                    string OppositeComBankNo = dr["OppositeComBankNo"].ToString();
                    string IsNewSupplier = dr["IsNewSupplier"].ToString();
                    // With IsNewSupplier "Y", the supplier row under OppositeComName_xID, which
                    // AfterInsert pointed at the created supplier, also takes the NewSupplier
                    // name, so editing the name renames that row in place.
                    if (IsNewSupplier == "Y")
                    {
                        string NewSupplier = dr["NewSupplier"].ToString();
                        string sql1 = "update Pur_GoveSupplier set name='" + SqlText.Escape(NewSupplier)+ "',OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where id=" + OppositeComName;
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                            sql1 = "update Pur_GoveSupplier set name='" + SqlText.Escape(NewSupplier) + "', OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd HH24:MI:SS') where id=" + OppositeComName;

                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql1);
                    }
                    else
                    {
                        // Otherwise only the contact and bank fields change and the supplier keeps
                        // its name.
                        string sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "' where id=" + OppositeComName;
                        if (this.RunServerFunction.SystemFunction.DBType == PanDataBaseType.Oracle)
                            sql = "update Pur_GoveSupplier set OppositeMan='" + SqlText.Escape(OppositeMan) + "',OppositeComAddress='" + SqlText.Escape(OppositeComAddress) + "',OppositeTele='" + SqlText.Escape(OppositeTele) + "',BankName='" + SqlText.Escape(OppositeComBank) + "',BankNo='" + SqlText.Escape(OppositeComBankNo) + "',UpdateSuuTime=to_date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "','yyyy-mm-dd HH24:MI:SS') where id=" + OppositeComName ;

                        this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, sql);
                    }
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
