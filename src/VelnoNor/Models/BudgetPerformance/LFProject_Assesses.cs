/*
 * Holds one assessment record of a large-fund project, linked to its project by LFProjectID.
 * Besides the assessors, the user and two timestamps, it carries free-text findings for each
 * criterion, grouped by the JC, GL and SS name prefixes, plus overall result, effect and remark
 * texts.
 */
using System;

namespace VelnoNor.Models.BudgetPerformance
{
    //大额资金项目评估类
    public class LFProject_Assesses
    {
        /// <summary>
        /// Both IDs are decimal rather than int, unlike the ID fields of LargFundProject.
        /// </summary>
        public decimal LFPAssID { get; set; }//大额资金评估ID
        public decimal LFProjectID { get; set; }//大额资金项目ID
        public string LFPAssessors { get; set; }//大额资金评估人（多个用逗号隔开）
        /// <summary>
        /// These DateTime fields are not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime LFPAssessTime { get; set; }//大额资金评估日
        public DateTime LFPAssUpdateTime { get; set; }//大额资金评估最右修改日
        public string LFPAssPartiesOpinion { get; set; }//大额资金参评人意见(此字段弃用)
        public decimal LFPAssUserID { get; set; }//参评用户
        public string LFPAss_JC_LXYJ { get; set; }//立项依据
        public string LFPAss_JC_LXCX { get; set; }//立项程序
        public string LFPAss_JC_JXMB { get; set; }//绩效目标
        public string LFPAss_JC_JXMB2 { get; set; }//绩效目标2
        public string LFPAss_JC_YSBZ { get; set; }//预算编制
        public string LFPAss_JC_ZJFB { get; set; }//资金分布
        public string LFPAss_GL_ZJDWL { get; set; }//资金到位率
        public string LFPAss_GL_YSZXL { get; set; }//预算执行率
        public string LFPAss_GL_ZJSYHGX { get; set; }//资金使用合规性
        public string LFPAss_SS_GLZD { get; set; }// 管理制度
        public string LFPAss_SS_YWGLZD { get; set; }// 业务管理制度
        public string LFPAss_SS_ZZJG { get; set; }// 组织机构
        public string LFPAss_SS_XMGL { get; set; }// 项目管理
        public string LFPAss_SS_KJHS { get; set; }// 会计核算
        public string LFPAss_SS_ZZJGJK { get; set; }// 组织机构监控
        public string LFPAss_SS_TZSX { get; set; }// 投资实效
        public string LFPAss_SS_DAZL { get; set; }// 档案资料    
        public string LFPAss_XMCC { get; set; }//项目成绩
        public string LFPAss_XMXG { get; set; }//项目效果
        public string LFPAssCompAssessment { get; set; }//其他说明
    }

}
