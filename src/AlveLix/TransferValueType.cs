/*
 * Four conversion modes; each alias declared after IntlString shares its value, 3.
 */
namespace AlveLix
{
    /// <summary>
    /// 值与字符串互转的方式（IntlString、解析类型、BackEnd、前台展现到DataSet为同一值）
    /// </summary>
    public enum TransferValueType
    {
        String = 0,
        Decimal = 1,
        XmlRow = 2,
        IntlString = 3,
        解析类型 = IntlString,
        BackEnd = IntlString,
        前台展现到DataSet = IntlString
    }
}
