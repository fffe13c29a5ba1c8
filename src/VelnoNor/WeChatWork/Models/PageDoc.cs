/*
 * Holds one document for display. main and child start empty, while Pay, SettlmentInfo and
 * ReceiptInfo stay null until assigned.
 */
using System.Collections.Generic;

namespace VelnoNor.WeChatWork.Models
{
    /// <summary>
    /// 单据数据：主卡、子卡、预算支付、结算信息、收款信息
    /// </summary>
    public class PageDoc
    {
        public PageDocContent main = new PageDocContent();
        public List<PageDocContent> child = new List<PageDocContent>();
        public PageDocContent Pay;
        public PageDocContent SettlmentInfo;
        public PageDocContent ReceiptInfo;
    }
}
