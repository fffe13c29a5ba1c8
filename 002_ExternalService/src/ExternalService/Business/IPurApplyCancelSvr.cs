using VelnoNor.ExternalServiceInterface;

namespace PanServerExternalFunction.Business
{
    public interface IPurApplyCancelSvr : ServiceBaseInterface
    {
        void customCheckInfo(decimal preCheckDocID, decimal CurrentRecordID, DBOperationInterface dbFun);
    }
}
