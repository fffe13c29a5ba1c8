/*
 * Declares two settlement hooks. One takes a card name, record id, database interface and flag;
 * the other receives a data row and a D_PAYEE by reference.
 */
using PanSchema.DomainObject;
using System.Data;
using Newtonsoft.Json.Linq;

using VelnoNor.Attributes;
using VelnoNor.ExternalServiceInterface;



namespace VelnoNor.ExtensionsService
{
   public interface IExtensionService
    {
       void SettlementInfo_Trigger(string CardName, decimal CurrentRecordID, DBOperationInterface dbFun, bool flag);
       void After_SettlementInfo_AfterInsert(DataRow currentData, ref D_PAYEE pay, DBOperationInterface dbFun);
    }
}
