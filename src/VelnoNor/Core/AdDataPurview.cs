/*
 * One AD_DATAPURVIEW row as a serializable object, with upper-case property names mirroring the
 * table's columns; maximum and minimum values are kept as text like the rest.
 */
using System;

namespace VelnoNor.Core
{
    /// <summary>
    /// 数据权限(表 AD_DATAPURVIEW)：角色在卡片某权限因子上的取值
    /// </summary>
    [Serializable]
    public class AdDataPurview
    {
        public decimal ID { get; set; }
        public string CARD { get; set; }
        public decimal ROLEID { get; set; }
        public string FACTOR { get; set; }
        public string FEATURE { get; set; }
        public string TYPE { get; set; }
        public string VALUE { get; set; }
        public string MAXVALUE { get; set; }
        public string MINVALUE { get; set; }
    }
}
