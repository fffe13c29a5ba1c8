/*
 * After a bid record is inserted, makes sure its supplier exists in Pur_GoveSupplier, matching by
 * exact name. If no supplier has that name, one is created from the bid's supplier fields with a
 * generated code. The bid's SUPPLIERCODE_XID is then set to the new supplier's ID. When a supplier
 * with that name already exists, nothing is written. Failures set Message and return false.
 */
using System;
using System.Data;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;
using System.Collections.Specialized;

namespace ValteRen
{
    /// <summary>
    ///购买申报单招标信息
    /// </summary>
    [ValteRenClass("Pur_BuyApplyBid")]
    public class Pur_BuyApplyBid : SyviVo
    {
        #region ISheetTask 成员
        public bool AfterInsert()
        {
            try
            {
                // Reads the saved bid record back, so the supplier values are taken as stored.
                DataRow _drSpr = this.RunServerFunction.DBFunction.GetCardData(this.CardName, this.CurrentRecordID).Rows[0];
                string _SupplierName = _drSpr["SupplierName"].ToString();
                string _SupplierMan = _drSpr["SupplierMan"].ToString();
                string _SupplierAddr = _drSpr["SupplierAddr"].ToString();
                string _SupplierContract = _drSpr["SupplierContract"].ToString();
                string _SupplierBank = _drSpr["SupplierBank"].ToString();
                string _SupplierBankNo = _drSpr["SupplierBankNo"].ToString();
                // Single quotes in the name are doubled so that a name containing an apostrophe
                // stays inside one SQL string literal.
                DataTable _dtSupplier = this.RunServerFunction.DBFunction.GetCardData("Pur_GoveSupplier", "Name='" + _SupplierName.Replace("'", "''") + "'");
                // A supplier is created only when no row matches. One match or several matches
                // leave the bid as it is.
                if (_dtSupplier.Rows.Count == 0)
                {
                    // A sequence value is drawn only on this path, so no code is used up when the
                    // supplier already exists.
                    string _sGenCode = this.RunServerFunction.DBFunction.GetSequence("PUR_GOVESUPPLIER", "CODE", "S", "");
                    NameValueCollection _nvc = new NameValueCollection();
                    _nvc.Add("BankName", _SupplierBank);
                    _nvc.Add("BankNo", _SupplierBankNo);
                    // The bid has no source for CharterCode and PostCode, so they are stored
                    // empty.
                    _nvc.Add("CharterCode", "");
                    _nvc.Add("Code", _sGenCode);
                    _nvc.Add("Name", _SupplierName);
                    _nvc.Add("OppositeComAddress", _SupplierAddr);
                    _nvc.Add("OppositeMan", _SupplierMan);
                    _nvc.Add("OppositeTele", _SupplierContract);
                    _nvc.Add("PostCode", "");
                    // The insert time is the server's local time, stored as formatted text.
                    _nvc.Add("InsertSuuTime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // The created object is cast to PUR_GOVESUPPLIER so its ID can be written back
                    // to the bid.
                    PUR_GOVESUPPLIER _curSupplier = (PUR_GOVESUPPLIER)this.RunServerFunction.DBFunction.CreateSingle("Pur_GoveSupplier", _nvc, null);
                    // Links the bid to the new supplier by updating the current card table by
                    // record ID.
                    this.RunServerFunction.DBFunction.ExecuteNonQuery(CommandType.Text, "update " + this.CardName + " set SUPPLIERCODE_XID=" + _curSupplier.ID.ToString() + " where id=" + this.CurrentRecordID.ToString());
                }
                return true;
            }
            catch (Exception ex)
            {
                this.Message = ex.Message;
                return false;
            }
        }
        #endregion
    }
}
