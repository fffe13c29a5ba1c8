using Spring.Stereotype;
using Spring.Transaction.Interceptor;
using System.Transactions;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.ExternalFunctionMethod;
using AlveLix;


namespace VelnoNor.Server
{
    /// <summary>
    /// 合同服务处理类
    /// </summary>
    [Service("ContractService")]
    public class ContractService : IContractService
    {
        public ContractService()
        {
        }
         
    }
}
