/*
 * Serializable record pairing a document-number sequence with its prefix and suffix, built from a
 * PanSequence.
 */
using System;
using SelvaNo.Base;

namespace VelnoNor.Core
{
    /// <summary>
    /// 单据号序列：AD_SEQUENCE 中的序列名(卡片字段的序列ID)及单据号前缀、后缀
    /// </summary>
    [Serializable]
    public class AdSequence
    {
        public string Name;
        public string Prefix;
        public string Suffix;

        public AdSequence(PanSequence sequence, string prefix, string suffix)
        {
            // Name takes the sequence's ID, so a null sequence throws here.
            Name = sequence.ID;
            Prefix = prefix;
            Suffix = suffix;
        }
    }
}
