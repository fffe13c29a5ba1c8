/*
 * Declares card services: whether a field belongs to a card, receipt type lookup by document type,
 * the card's first ID field name in short and full form, field types as a DataTable, and a
 * description for an invalid document from database parameters and a receipt type.
 */
using System;
using System.Data;
using SelvaNo.Base;
namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 表单相关服务接口
    /// </summary>
    public interface CardInterface : ServiceBaseInterface
    {
        //判断FieldName字段是否在CardName表中
        bool InCard(String FieldName, String CardName);
        //通过名称获取单据类型
        PanReceiptType GetReceiptTypeByDocType(string DocType);

        //获取第一个ID字段的全名称
        string GetCardIDFieldFullName(string cardName);


        //获取第一个ID字段的名称
        string GetCardIDFieldName(string cardName);

        DataTable GetFieldType(string CardName);

        string GetDescriptionForInvalidDoc(AlveLix.DBOperation.IPanExternalDbParameters dbParameters, SelvaNo.Base.PanReceiptType ReceiptType);
    }
}
