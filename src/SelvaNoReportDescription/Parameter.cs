/*
 * XML-serialized description of one report parameter: its name, data type and whether it accepts
 * several values; the type stays Varchar when the attribute is absent.
 */
using System.Xml.Serialization;

namespace SelvaNoReportDescription
{
    /// <summary>
    /// 报表参数数据类型
    /// </summary>
    public enum ParameterDataType
    {
        Varchar,
        Int,
        Decimal,
        DateTime,
        Time,
        Boolean
    }

    /// <summary>
    /// 报表参数
    /// </summary>
    public class Parameter
    {
        [XmlAttribute]
        public string Name = "";

        [XmlAttribute]
        public ParameterDataType DataType = ParameterDataType.Varchar;

        [XmlAttribute]
        public bool MultiValue;
    }
}
