using System.Collections.Generic;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;

namespace VelnoNor.Service
{
    /// <summary>
    /// 主数据（MDM）人员同步的项目扩展，Spring 对象名 MDMService（未配置时不扩展）
    /// </summary>
    public interface IMDMService
    {
        /// <summary>
        /// 新增人员时补充人员信息
        /// </summary>
        void insert(ref D_USER user, MDM_USER_MANNUAL mannual);

        /// <summary>
        /// 调整人员时补充人员信息，变更说明加入 datalist
        /// </summary>
        void update(ref D_USER user, ref List<string> datalist, MDM_USER_MANNUAL mannual, DBOperationInterface dbFunction);
    }
}
