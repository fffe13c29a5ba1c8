/*
 * Keeps the D_Payee table in step with settlement records and passes save and delete events on to
 * an extension service. After an insert or update, the hooks read back the saved row's payee, bank
 * number and bank name. If no payee row with that exact triple exists, one is created with the
 * next numeric payee code. The extension service is looked up again in every hook and may be
 * absent; when it is, the payee is still created but no trigger runs. Before-hooks call the
 * trigger with false and after-hooks with true, and every public hook catches any exception,
 * stores its text in Message and returns false.
 */
namespace ValteRen
{
    using System;
    using System.Data;
    using VelnoNor.Attributes;
    using PanSchema.DomainObject;
    using VelnoNor.ExtensionsService;
    using AlveLix;
    using VelnoNor.Core;
    using PanServerExternalFunction;
    using Nullables;

    [ValteRenClass("After_SettlementInfo")]
    public class After_SettlementInfo : SyviVo
    {


        /// <summary>
        /// Runs after a settlement record is saved. It returns true on success, and returns false
        /// with Message set on any failure, including a missing row or a payee code that cannot be
        /// parsed.
        /// </summary>
        public bool AfterInsert()
        {
            try
            {
                // Reads the stored row again; if the record is not found, Rows[0] throws and the
                // method returns false.
                DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                // Only DBNull maps to the placeholder "-". An empty string stays empty and takes
                // part in the lookup below as ''.
                string sneedName_xNo = DBNull.Value.Equals(dr["payee"]) ? "-" : dr["payee"].ToString();
                string BankNo = DBNull.Value.Equals(dr["BankNo"]) ? "-" : dr["BankNo"].ToString();
                string BankName = DBNull.Value.Equals(dr["BankName"]) ? "-" : dr["BankName"].ToString();
                // With no payee data at all there is nothing to register, so only the settlement
                // trigger runs.
                if (sneedName_xNo == "-" && BankNo == "-" && BankName == "-")
                {
                    RunSettlementTrigger();
                    return true;
                }

                // Matches exactly on all three fields, with quotes doubled by SqlText.Escape; any
                // existing match means no new payee is needed.
                DataTable sds = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from D_Payee where payee='" + SqlText.Escape(sneedName_xNo) + "' and BankNo='" + SqlText.Escape(BankNo) + "' and BankName='" + SqlText.Escape(BankName) + "'").Tables[0];
                if (sds.Rows.Count == 0)
                {
                    // Start value, used only when D_Payee has no rows.
                    string maxcode = "10000";
                    DataTable maxtype = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select payeecode from D_Payee order by payeecode desc").Tables[0];
                    if (maxtype.Rows.Count > 0)
                    {
                        // Takes the first payeecode in descending order and adds one, e.g. "10057"
                        // becomes "10058". A non-numeric code makes Int32.Parse throw, which ends
                        // in false.
                        maxcode = (Int32.Parse(maxtype.Rows[0]["payeecode"].ToString()) + 1).ToString();
                    }
                    PanSchema.DomainObject.D_PAYEE newPayee = new PanSchema.DomainObject.D_PAYEE();
                    newPayee.BankName = BankName;
                    newPayee.BankNo = BankNo;
                    newPayee.payee = sneedName_xNo;
                    newPayee.payeecode = maxcode;

                    // When the service exists, it may change newPayee through the ref argument
                    // before the insert, and the trigger runs before the payee row is written.
                    var _service = (IExtensionService)PanEnvironment.GetObjectDef("ExtensionService");
                    if (_service != null)
                    {
                        _service.After_SettlementInfo_AfterInsert(dr,ref newPayee, this.RunServerFunction.DBFunction);
                        _service.SettlementInfo_Trigger(this.CardName, this.CurrentRecordID, this.RunServerFunction.DBFunction, true);
                    }
                    // Inserted whether or not the service was found.
                    this.RunServerFunction.DBFunction.Insert(newPayee);
                }
                else
                    RunSettlementTrigger();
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

        // Same steps as AfterInsert, so a record edited to a new payee, bank number or bank name
        // also gets a D_Payee row, while the previously matched payee row is left as it is.
        try
        {
            DataRow dr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
            string sneedName_xNo = DBNull.Value.Equals(dr["payee"]) ? "-" : dr["payee"].ToString();
            string BankNo = DBNull.Value.Equals(dr["BankNo"]) ? "-" : dr["BankNo"].ToString();
            string BankName = DBNull.Value.Equals(dr["BankName"]) ? "-" : dr["BankName"].ToString();
            if (sneedName_xNo == "-" && BankNo == "-" && BankName == "-")
            {
                RunSettlementTrigger();
                return true;
            }

            DataTable sds = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select id from D_Payee where payee='" + SqlText.Escape(sneedName_xNo) + "' and BankNo='" + SqlText.Escape(BankNo) + "' and BankName='" + SqlText.Escape(BankName) + "'").Tables[0];
            if (sds.Rows.Count == 0)
            {
                string maxcode = "10000";
                DataTable maxtype = this.RunServerFunction.DBFunction.DataSetCreate(CommandType.Text, "select payeecode from D_Payee order by payeecode desc").Tables[0];
                if (maxtype.Rows.Count > 0)
                {
                    maxcode = (Int32.Parse(maxtype.Rows[0]["payeecode"].ToString()) + 1).ToString();
                }
                PanSchema.DomainObject.D_PAYEE newPayee = new PanSchema.DomainObject.D_PAYEE();
                newPayee.BankName = BankName;
                newPayee.BankNo = BankNo;
                newPayee.payee = sneedName_xNo;
                newPayee.payeecode = maxcode;
                var _service = (IExtensionService)PanEnvironment.GetObjectDef("ExtensionService");
                if (_service != null)
                {
                    _service.After_SettlementInfo_AfterInsert(dr,ref newPayee, this.RunServerFunction.DBFunction);
                    _service.SettlementInfo_Trigger(this.CardName, this.CurrentRecordID, this.RunServerFunction.DBFunction, true);
                }
                this.RunServerFunction.DBFunction.Insert(newPayee);
            }
            else
                RunSettlementTrigger();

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
            // The trigger is told false before the change is written, and AfterUpdate later sends
            // true for the same record.
            var _service = (IExtensionService)PanEnvironment.GetObjectDef("ExtensionService");
            if (_service != null)
            {
                _service.SettlementInfo_Trigger(this.CardName, this.CurrentRecordID, this.RunServerFunction.DBFunction, false);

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
    /// 删除之前执行
    /// </summary>
    /// <returns></returns>
    public bool BeforeDelete()
    {
        
        try
        {
            // Only the false trigger runs before deletion; this class has no after-delete hook.
            var _service = (IExtensionService)PanEnvironment.GetObjectDef("ExtensionService");
            if (_service!=null)
            {
                _service.SettlementInfo_Trigger(this.CardName,this.CurrentRecordID,this.RunServerFunction.DBFunction,false);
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
    /// Shared by the paths that need no new payee; it does nothing when no ExtensionService is
    /// registered.
    /// </summary>
    private void RunSettlementTrigger()
    {
        var _service = (IExtensionService)PanEnvironment.GetObjectDef("ExtensionService");
        if (_service != null)
            _service.SettlementInfo_Trigger(this.CardName, this.CurrentRecordID, this.RunServerFunction.DBFunction, true);
    }

}
}
