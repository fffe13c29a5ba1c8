/*
 * Describes report data drawn from a stored procedure: the procedure name, the parameter names
 * passed to it, and each returned table with its typed fields, all read from and written to XML
 * attributes and elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelvaNoReportDescription
{
    /// <summary>
    /// 报表数据来自存储过程
    /// </summary>
    public class ProcedureData
    {
        [XmlAttribute]
        public string ProcedureName = "";

        /// <summary>
        /// Each name is its own Parameter element directly under ProcedureData, with no wrapping
        /// list element.
        /// </summary>
        [XmlElement("Parameter")]
        public List<string> Parameters = new List<string>();

        [XmlElement("ProcedureTable")]
        public List<ProcedureTable> ProcedureTables = new List<ProcedureTable>();
    }

    /// <summary>
    /// 存储过程返回的表
    /// </summary>
    public class ProcedureTable
    {
        [XmlAttribute]
        public string Name = "";

        [XmlElement("Field")]
        public List<FieldFromProcedure> Fields = new List<FieldFromProcedure>();
    }

    /// <summary>
    /// 存储过程返回表的字段
    /// </summary>
    public class FieldFromProcedure
    {
        [XmlAttribute]
        public string Name = "";

        [XmlAttribute]
        public ParameterDataType ValueType = ParameterDataType.Varchar;
    }
}
