using System;
using System.Collections.Specialized;

namespace VelnoNor.Models.BudgetPerformance
{
    /// <summary>
    /// 大额项目
    /// </summary>
    public class LargFundProject
    {
        /// <summary>
        /// 大额资金项目请求ID
        /// </summary>
        public int LFPID { get; set; }
        /// <summary>
        /// 大额资金项目名称
        /// </summary>
        public string LFPName { get; set; }
        /// <summary>
        /// 大额资金项目编码
        /// </summary>
        public string LFPCode { get; set; }
        /// <summary>
        /// 大额资金项目开始年份
        /// </summary>
        public string LFPFirstYear { get; set; }
        /// <summary>
        /// 大额资金项目结束年份
        /// </summary>
        public string LFPLastYear { get; set; }
        /// <summary>
        /// 大额资金项目类别ID
        /// </summary>
        public int LFPCatagoryID { get; set; }
        /// <summary>
        /// 大额资金项目类别名称
        /// </summary>
        public string LFPCatagoryName { get; set; }
        /// <summary>
        /// 大额资金项目主管部门ID
        /// </summary>
        public int LFPOrgID { get; set; }
        /// <summary>
        /// 大额资金项目主管部门名称
        /// </summary>
        public string LFPOrgName { get; set; }
        /// <summary>
        /// 大额资金项目总金额
        /// </summary>
        public decimal LFPTotalAmount { get; set; }
        /// <summary>
        /// 大额资金项目已执行金额
        /// </summary>
        public decimal LFPExcutedAmount { get; set; }
        /// <summary>
        /// 大额资金项目简介
        /// </summary>
        public string LFPIntroduction { get; set; }
        /// <summary>
        /// 大额资金项目举措
        /// </summary>
        public string LFPMeasure { get; set; }
        /// <summary>
        /// 大额资金项目是否删除
        /// </summary>
        public bool LFPIsInvalid { get; set; }
        /// <summary>
        /// 大额资金项目创建日
        /// </summary>
        public DateTime LFPCreateTime { get; set; }
        /// <summary>
        /// 大额资金项目上次更新日
        /// </summary>
        public DateTime LFPLastUpdateTime { get; set; }
        /// <summary>
        ///大额资金项目最右修改的用户ID
        /// </summary>
        public int LFPLastModifiedUserID { get; set; }
        /// <summary>
        ///大额资金项目创建用户ID
        /// </summary>
        public int LFPCreateUserID { get; set; }
        /// <summary>
        ///大额资金项目可行性
        /// </summary>
        public string LFPDeclareFeasibility { get; set; }
        /// <summary>
        ///大额资金项目必要性
        /// </summary>
        public string LFPDeclareNecessity { get; set; }
        /// <summary>
        /// 当前任务信息
        /// </summary>
        public HybridDictionary CurrentTask { get; set; }
        /// <summary>
        /// 任务总数
        /// </summary>
        public int TaskAllCount { get; set; }
        /// <summary>
        /// 任务完成数
        /// </summary>
        public int TaskFinishedCount { get; set; }
        /// <summary>
        /// 任务未完成数
        /// </summary>
        public int TaskUnFinishedCount { get; set; }
    }
}
