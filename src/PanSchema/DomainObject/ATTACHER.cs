/*
 * Describes one attached file: the card and record it belongs to, its name and type, the node and
 * uploading user, and a set of string flags for deleting, downloading, previewing and visibility.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 ATTACHER 的实体(表 ATTACHER)
    /// </summary>
    [Serializable]
    public class ATTACHER : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string CardName { get; set; }
        public string DateMark { get; set; }
        /// <summary>
        /// DeleteAble, DownloadAble, PreviewAble and the other yes/no columns are plain strings, so
        /// this class does not restrict their values.
        /// </summary>
        public string DeleteAble { get; set; }
        public string Discard { get; set; }
        public string DocName { get; set; }
        public string DocType { get; set; }
        public string DownloadAble { get; set; }
        public string EveryoneVisible { get; set; }
        public string FilterType { get; set; }
        public string FilterValue { get; set; }
        public NullableDecimal Node_xID { get; set; }
        public string PreviewAble { get; set; }
        public NullableDecimal RecordId { get; set; }
        public string SystemUpload { get; set; }
        public NullableDecimal UploadUserCode_xID { get; set; }
    }
}
