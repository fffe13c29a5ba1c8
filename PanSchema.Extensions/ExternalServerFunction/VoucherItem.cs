/*
 * Holds one voucher detail row as a plain data carrier with no behaviour of its own: twenty-seven
 * string properties and three decimal amounts. Every string property starts as an empty string
 * rather than null, so reading a field that was never set gives "" and needs no null check.
 */
namespace ExternalServerFunction
{
    /// <summary>
    /// 凭证明细行（NKJKMX）
    /// </summary>
    public class VoucherItem
    {
        public string F_FLID { get; set; } = "";
        public string F_FLBH { get; set; } = "";
        public string F_FLLX { get; set; } = "";
        public string F_YSND { get; set; } = "";
        public string F_YSBH { get; set; } = "";
        public string F_XMBH { get; set; } = "";
        public string F_XMMC { get; set; } = "";
        public string F_ZJBH { get; set; } = "";
        public string F_ZJMC { get; set; } = "";
        public string F_ZJLY { get; set; } = "";
        public string F_XMLB { get; set; } = "";
        public string F_XMLBM { get; set; } = "";
        public string F_GNKMBH { get; set; } = "";
        public string F_GNKMMC { get; set; } = "";
        public string F_JJKMBH { get; set; } = "";
        public string F_JJKMMC { get; set; } = "";
        public string F_BMBH { get; set; } = "";
        public string F_BMMC { get; set; } = "";
        public string F_LXBH { get; set; } = "";
        public string F_RYBH { get; set; } = "";
        public string F_RYMC { get; set; } = "";
        public string F_GWKH { get; set; } = "";
        public string F_SFHK { get; set; } = "";
        public string F_JSFS { get; set; } = "";
        public string F_JSFSMC { get; set; } = "";
        public string F_DW_BH { get; set; } = "";
        public string F_DW_MC { get; set; } = "";
        /// <summary>
        /// The three amount properties default to 0 when not set, so a missing amount cannot be
        /// told apart from a zero amount.
        /// </summary>
        public decimal F_JE { get; set; }
        public decimal F_YHJE { get; set; }
        public decimal F_WHJE { get; set; }
    }
}
