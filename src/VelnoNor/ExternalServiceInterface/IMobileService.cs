using System.Text;
using System.Data;
using SelvaNo.Base;

namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 移动服务接口
    /// </summary>
    public interface MobileInterface
    {
        /// <summary>
        /// 创建明细的内容
        /// </summary>
        /// <param name="partSheetCardName">明细卡片名</param>
        /// <param name="key">明细卡片主键列名 忽略大小写</param>
        /// <param name="row">数据记录 datarow</param>
        /// <param name="card">卡片结构 BFSchema.Base.PanCard</param>
        /// <param name="contentBody">内容体 StringBuilder</param>
        void CreateDetailPage_AppendContent(string partSheetCardName,string key,DataRow row ,PanCard card, ref StringBuilder contentBody);
    }
}
