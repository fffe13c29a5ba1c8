/*
 * Declares a purchase-apply cancel contract: a check-info hook given a previous check document id,
 * a record id and the database service, plus a yes/no setting.
 */
using VelnoNor.ExternalServiceInterface;

namespace PanServerExternalFunction.Business
{
    public interface IPurApplyCancelSvr : ServiceBaseInterface
    {
        void customCheckInfo(decimal preCheckDocID, decimal CurrentRecordID, DBOperationInterface dbFun);
        /// <summary>
        /// 采购申请作废时保留以前的审批记录（置ISUSING=N）而不删除
        /// </summary>
        bool DoNotClearOldCheckInfo();
    }
}
