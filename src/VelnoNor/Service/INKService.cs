using System.Text;
using PanSchema.DomainObject;

namespace VelnoNor.Service
{
    /// <summary>
    /// 人员变更记录（AD_USERMODIFY）的项目扩展，Spring 对象名 NKService（未配置时不扩展）
    /// </summary>
    public interface INKService
    {
        /// <summary>
        /// 追加扩展字段的列名和值到人员变更记录的插入语句
        /// </summary>
        void InsertUserModifyExtendUserModSql(D_USER user, ref StringBuilder fields, ref StringBuilder values);
    }
}
