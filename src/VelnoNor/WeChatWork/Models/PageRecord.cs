/*
 * Carries a document's detail for the page. The three lists start empty, each entry a
 * HybridDictionary of one record. PageDoc and the string flags stay null until set.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace VelnoNor.WeChatWork.Models
{
    /// <summary>
    /// 单据详情：单据数据、处理记录、附件、N课知道、岗位责任、是否需CA、是否监督
    /// </summary>
    public class PageRecord
    {
        public PageDoc PageDoc;
        public List<HybridDictionary> CheckInfo = new List<HybridDictionary>();
        public List<HybridDictionary> Attacher = new List<HybridDictionary>();
        public List<HybridDictionary> Nkzd = new List<HybridDictionary>();
        public string DutyDes;
        public string ISNeedCa;
        public string IsSupervise;
    }
}
