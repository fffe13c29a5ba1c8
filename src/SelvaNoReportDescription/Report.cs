/*
 * One report's entry in the description file: name, child-report flag and pop-up window executive,
 * its parameters, and either queries or a stored-procedure source.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelvaNoReportDescription
{
    /// <summary>
    /// 报表：参数、查询（或存储过程）描述
    /// </summary>
    public class Report
    {
        [XmlAttribute]
        public string ReportName = "";

        [XmlAttribute]
        public bool HasChildReport;

        [XmlAttribute]
        public string PopWindowExecutive = "";

        [XmlElement("Parameter")]
        public List<Parameter> Parameters = new List<Parameter>();

        [XmlElement("Query")]
        public List<Query> Querys = new List<Query>();

        /// <summary>
        /// 存储过程数据来源，为空时数据来自查询
        /// </summary>
        [XmlElement("ProcedureData")]
        public ProcedureData ProcedureData;

        public bool DoesDataFromProcedure
        {
            // Only the presence of a ProcedureData element decides the data source; Querys may
            // still hold entries.
            get { return ProcedureData != null; }
        }

        public Parameter GetParameter(string name)
        {
            // Case-insensitive and untrimmed; the first match wins, and null comes back when none
            // matches.
            return Parameters.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
