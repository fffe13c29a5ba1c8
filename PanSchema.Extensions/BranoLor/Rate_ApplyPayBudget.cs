using VelnoNor.Core;
using PanSchema.DomainObject;
using VelnoNor.ExternalServiceInterface;
using PanServerExternalFunction;
using AlveLix;

namespace BranoLor
{
    /// <summary>
    /// 请款单对应的申请单信息
    /// </summary>
    class Rate_ApplyPayBudget: AbstractDomainObject
    {
        /// <summary>
        /// 预算申请单记录
        /// </summary>
        public RATE_DOCBUDGETAPPLY DocBudgetApply { get; set; }

        /// <summary>
        /// 预算申请预算行记录
        /// </summary>
        public RATE_DOCBUDGETAPPLYACCOUNT DocBudgetApplyAccount { get; set; }

        /// <summary>
        /// 预算请款单预算记录
        /// </summary>
        public RATE_DOCBUDGETPAY DocBudgetPay { get; set; }
    }
}
