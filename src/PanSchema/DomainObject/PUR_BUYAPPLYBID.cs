/*
 * Holds one bid row with the supplier details as free text beside two nullable decimal columns.
 * The class has no logic of its own.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 PUR_BUYAPPLYBID 的实体(表 PUR_BUYAPPLYBID)
    /// </summary>
    [Serializable]
    public class PUR_BUYAPPLYBID : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal SheetPointer_xID { get; set; }
        public string SupplierName { get; set; }
        public string SupplierMan { get; set; }
        public string SupplierAddr { get; set; }
        public string SupplierContract { get; set; }
        public string SupplierBank { get; set; }
        public string SupplierBankNo { get; set; }
        /// <summary>
        /// SUPPLIERCODE_XID is stored apart from the SupplierName and other supplier text fields,
        /// so changing one does not refresh the others.
        /// </summary>
        public NullableDecimal SUPPLIERCODE_XID { get; set; }
    }
}
