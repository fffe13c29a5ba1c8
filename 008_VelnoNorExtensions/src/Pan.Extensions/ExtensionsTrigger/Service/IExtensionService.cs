using PanSchema.DomainObject;
using System.Data;
using Newtonsoft.Json.Linq;
using PanSchema.ServiceInterface;
using PanSchema.ServiceImplements;

using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;
using PanSchema.HSLServiceInterface;



namespace VelnoNor.ExtensionsService
{
   public interface IExtensionService
    {
       void SettlementInfo_Trigger(string CardName, decimal CurrentRecordID, DBOperationInterface dbFun, bool flag);
       void After_SettlementInfo_AfterInsert(DataRow currentData, ref D_PAYEE pay, DBOperationInterface dbFun);
    }
}
