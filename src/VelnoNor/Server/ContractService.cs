/*
 * Marks ContractService as a Spring service named "ContractService" implementing IContractService;
 * it has only an empty parameterless constructor.
 */
using Spring.Stereotype;
using System.Transactions;
using VelnoNor.ExternalServiceInterface;
using AlveLix;


namespace VelnoNor.Server
{
    /// <summary>
    /// 合同服务处理类
    /// </summary>
    [Spring.Stereotype.Service("ContractService")]
    public class ContractService : IContractService
    {
        public ContractService()
        {
        }
         
    }
}
