/*
 * Exposes card metadata lookups to external service code. Most methods forward their arguments
 * unchanged to Utils.ParameterHelper static helpers. GetFieldType instead goes through the server
 * function object's service stub. Nothing here keeps state of its own.
 */
using AlveLix;
using SelvaNo.Base;
using System.Data;
using AlveLix.DBOperation;
using VelnoNor.Service;

namespace VelnoNor.ExternalService
{
    public class Card : ExternalServiceBase, VelnoNor.ExternalServiceInterface.CardInterface
    {

        public Card(RunServerFunctionClass serverFunctionObject)
            : base(serverFunctionObject)
        {

        }

        public string GetCardIDFieldFullName(string cardName)
        {

            return Utils.ParameterHelper.GetCardIDFieldFullName(cardName);
        }

        public string GetCardIDFieldName(string cardName)
        {
            return Utils.ParameterHelper.GetCardIDFieldName(cardName);
        }

        public string GetDescriptionForInvalidDoc(IPanExternalDbParameters dbParameters, PanReceiptType ReceiptType)
        {
            // The interface argument is cast to PanExternalDbParameters to reach its wrapped
            // IDbParameters, so any other implementation throws InvalidCastException here.
            return Utils.ParameterHelper.GetDescriptionForInvalidDoc(((PanExternalDbParameters)dbParameters).Parameters, ReceiptType);
        }



        /// <summary>
        /// 获取字段类型
        /// </summary>
        /// <param name="CardName"></param>
        /// <returns></returns>
        public DataTable GetFieldType(string CardName)
        {
            // Unlike the other lookups, this one calls the service stub and passes no user
            // session.
            return ServerFunctionObject.serviceStub.GetFieldType(CardName);
        }

        public PanReceiptType GetReceiptTypeByDocType(string DocType)
        {
            return Utils.ParameterHelper.GetReceiptTypeByDocType(DocType);
        }

        public bool InCard(string FieldName, string CardName)
        {
            return Utils.ParameterHelper.InCard(FieldName, CardName);
        }

    }
}
