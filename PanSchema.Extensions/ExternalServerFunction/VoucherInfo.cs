/*
 * Defines the objects that Convert2GAInfo fills and Json.NET serializes as the voucher request.
 * VoucherInfo holds the VoucherParam, whose environment and parameter roots come from GetConfigs,
 * and a list of VoucherData, each with one VoucherHeader and its line items. Property names are
 * the keys on the wire, so renaming any of them changes the JSON the service receives.
 */
using System.Collections.Generic;

namespace ExternalServerFunction
{
    public class VoucherParam
    {
        /// <summary>
        /// These lower-case names appear unchanged as keys of the JSON param object.
        /// </summary>
        public ParamRoot paramRoot { get; set; }
        public EnvRoot envRoot { get; set; }
    }
    public class ParamRoot
    {
        /// <summary>
        /// In the send path, GetConfigs replaces this initial value with the configured one.
        /// </summary>
        private string _F_GUID = "00000000-0000-0000-0000-000000000000";

        public string F_GUID
        {
            get { return _F_GUID; }
            set { _F_GUID = value; }
        }
    }
    public class EnvRoot
    {
        /// <summary>
        /// Json.NET serializes public fields as well as properties, so database name and number
        /// each appear twice in envRoot, under the field and the property names.
        /// </summary>
        public string _DataBaseName = "TELVALOR";

        public string _DBNO = "TELVALOR";

        public string DBNO
        {
            get { return _DBNO; }
            set { _DBNO = value; }
        }

        public string DataBaseName
        {
            get { return _DataBaseName; }
            set { _DataBaseName = value; }
        }
    }

    public class VoucherInfo
    {

        public VoucherParam Param { get; set; }

        public List<VoucherData> Data { get; set; }


    }
    public class VoucherData
    {
        public VoucherHeader CurrentRow { get; set; }

        /// <summary>
        /// Lines keep the order Convert2GAInfo added them: budget, then cost, then settlement.
        /// </summary>
        public List<VoucherItem> NKJKMX { get; set; }
    }

    /// <summary>
    /// Backing fields start as empty strings and 0, so unset properties serialize as empty text,
    /// not null. Only the public properties reach the JSON, under names that differ from the
    /// private fields.
    /// </summary>
    public class VoucherHeader
    {
        private string _BusinessCode = "";
        private string _BusinessID = "";
        private string _TypeCode = "";
        private string _TypeName = "";
        private string _CostCode = "";
        private string _CostName = "";
        private string _UnitCode = "";
        private string _UnitName = "";
        private decimal _TotalAmount = 0;
        private string _Desc = "";
        private string _CreateDate = "";
        private string _PayDate = "";
        private string _CreatorCode = "";
        private string _CreatorName = "";
        private string _ResFlag = "";
        private string _ErrorMes = "";

        public string F_NKID
        {
            get { return _BusinessID; }
            set { _BusinessID = value; }
        }

        public string F_NKBH
        {
            get { return _BusinessCode; }
            set { _BusinessCode = value; }
        }

        public string F_YWLX
        {
            get { return _TypeCode; }
            set { _TypeCode = value; }
        }

        public string F_YWLXMC
        {
            get { return _TypeName; }
            set { _TypeName = value; }
        }

        public string F_FYBH
        {
            get { return _CostCode; }
            set { _CostCode = value; }
        }

        public string F_FYMC
        {
            get { return _CostName; }
            set { _CostName = value; }
        }

        public string F_CODE
        {
            get { return _UnitCode; }
            set { _UnitCode = value; }
        }

        public string UnitName
        {
            get { return _UnitName; }
            set { _UnitName = value; }
        }

        public decimal F_ZJE
        {
            get { return _TotalAmount; }
            set { _TotalAmount = value; }
        }

        public string F_ZY
        {
            get { return _Desc; }
            set { _Desc = value; }
        }

        public string F_YWRQ
        {
            get { return _CreateDate; }
            set { _CreateDate = value; }
        }

        /// <summary>
        /// Convert2GAInfo never sets this, so it is always sent as an empty string.
        /// </summary>
        public string F_ZFRQ
        {
            get { return _PayDate; }
            set { _PayDate = value; }
        }

        public string F_ZDBH
        {
            get { return _CreatorCode; }
            set { _CreatorCode = value; }
        }

        public string F_ZDXM
        {
            get { return _CreatorName; }
            set { _CreatorName = value; }
        }
    }
}
