/*
 * Holds extra details of a business document: bill code, applying organisation, budget amount,
 * notes and summary. String properties store values unchanged but return them with each single
 * quote doubled, as quoted SQL literals require; decimal properties are plain auto-properties
 * starting at 0.
 */
using System;
using System.Configuration;

namespace govServerFunction
{
    /// <summary>
    /// 业务单据其他信息
    /// </summary>
    public class DocExtInfo
    {
        /// <summary>
        /// 编号
        /// </summary>
        [DefaultSettingValue("")]
        public String BillCode
        {
            // Escaping happens on each read, not on write, so repeated reads agree: stored a'b
            // always returns a''b.
            get { return _billcode.Replace("'", "''"); }
            set { _billcode = value; }
        }


        /// <summary>
        /// 台账支出应用组织
        /// </summary>
        [DefaultSettingValue("0")]
        public decimal ApplyOrgID
        {
            get;
            set;
        }

        /// <summary>
        /// 台账支出应用组织
        /// </summary>
        [DefaultSettingValue("")]
        public String ApplyOrgName
        {
            get { return _applyOrgName.Replace("'", "''"); }
            set { _applyOrgName = value; }
        }

        /// <summary>
        /// 预算金额
        /// </summary>
        [DefaultSettingValue("0")]
        public decimal BudgetAmount
        {
            get;
            set;
        }

        /// <summary>
        /// 备注
        /// </summary>
        [DefaultSettingValue("")]
        public String Notes
        {
            get { return _notes.Replace("'", "''"); }
            set { _notes = value; }
        }

        /// <summary>
        /// 摘要
        /// </summary>
        [DefaultSettingValue("")]
        public String DocDesc
        {
            get { return _docDesc.Replace("'", "''"); }
            set { _docDesc = value; }
        }


        /// <summary>
        /// Empty starting values keep the getters from failing before any set; assigning null makes
        /// the next read throw.
        /// </summary>
        private string _docDesc = "";
        private string _notes = "";
        private String _billcode = "";
        private string _applyOrgName = "";
    }
}
