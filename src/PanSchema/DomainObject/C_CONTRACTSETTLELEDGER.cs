/*
 * Links a bill through BillCode_xID to a contract through ContractCode_xID and stamps the insert
 * time; each link and the time may hold no value.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 C_CONTRACTSETTLELEDGER 的实体(表 C_CONTRACTSETTLELEDGER)
    /// </summary>
    [Serializable]
    public class C_CONTRACTSETTLELEDGER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BillCode_xID { get; set; }
        public NullableDecimal ContractCode_xID { get; set; }
        public NullableDateTime InsertTime { get; set; }
    }
}
