/*
 * Row under SheetPointer_xID that describes one cost item with FCostsItemLC and FCostsItemLN text,
 * a GKOrg_xID link and a finance code. Purchase settings sit in the Pur* properties and topic
 * settings in the Topic* properties, each link or date being nullable.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_FINANCECOSTSITEML 的实体(表 D_FINANCECOSTSITEML)
    /// </summary>
    [Serializable]
    public class D_FINANCECOSTSITEML : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string FCostsItemLC { get; set; }
        public string FCostsItemLN { get; set; }
        public NullableDecimal GKOrg_xID { get; set; }
        public string Financecode { get; set; }
        /// <summary>
        /// IsGovPurchase, IsItem, IsPurchase, IsTopic and PurIsImport are strings, so their type
        /// does not fix which values they accept.
        /// </summary>
        public string IsGovPurchase { get; set; }
        public string IsItem { get; set; }
        public string IsPurchase { get; set; }
        public string IsTopic { get; set; }
        public NullableDecimal PurAgentOrg_xID { get; set; }
        public NullableDateTime PurETA { get; set; }
        public NullableDecimal PurForm_xID { get; set; }
        public string PurIsImport { get; set; }
        public NullableDecimal PurMode_xID { get; set; }
        public NullableDecimal PurPMCode_xID { get; set; }
        public string PurProjectName { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public NullableDecimal TopicCharger_xID { get; set; }
        public NullableDecimal TopicClassify_xID { get; set; }
        /// <summary>
        /// The four Topic dates are separate NullableDateTime values, and this class does not check
        /// that TopicSDate comes before TopicEDate.
        /// </summary>
        public NullableDateTime TopicDate { get; set; }
        public NullableDateTime TopicEDate { get; set; }
        public NullableDateTime TopicPayDate { get; set; }
        public NullableDateTime TopicSDate { get; set; }
    }
}
