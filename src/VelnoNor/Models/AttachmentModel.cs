using System.ComponentModel.DataAnnotations;
using System.Web;

namespace VelnoNor.Models
{
    /// <summary>
    /// 附件上传及描述模型
    /// </summary>
    public class UploadAttachmentModel
    {
        /// <summary>
        /// 文件列表
        /// </summary>
        [Required]
        public HttpPostedFileBase[] Attachments { get; set; }
        /// <summary>
        /// 单据名
        /// </summary>
        public string CardName { get; set; }
        /// <summary>
        /// 单据GUID
        /// </summary>
        public string RecordId { get; set; }
    }

    /// <summary>
    /// 附件上传base64格式
    /// </summary>
    public class UploadAttachmentModelBase64
    {
        /// <summary>
        /// base64文件列表
        /// </summary>
        [Required]
        public string[] Attachments { get; set; }
        /// <summary>
        /// 访问权限
        /// </summary>
        public string Access { get; set; }
    }

    /// <summary>
    /// 服务器端附件返回模型
    /// </summary>
    public class FileResponse
    {
        /// <summary>
        /// 附件GUID
        /// </summary>
        public string FileId { get; set; }
        /// <summary>
        /// 文件名  不含扩展名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize { get; set; }
    }
}
