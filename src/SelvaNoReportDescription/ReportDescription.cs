/*
 * Reads the whole report description file into Report objects and finds one by name. Load
 * deserializes the file in one pass, and GetReport then walks the reports in file order, comparing
 * names after stripping an optional .rdlc ending from both sides.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace SelvaNoReportDescription
{
    /// <summary>
    /// 报表描述文件（所有报表的数据来源、参数、查询）
    /// 格式: &lt;ReportDescription&gt;&lt;Report ReportName=".." &gt;&lt;Parameter/&gt;&lt;Query/&gt;&lt;ProcedureData/&gt;&lt;/Report&gt;...&lt;/ReportDescription&gt;
    /// </summary>
    [XmlRoot("ReportDescription")]
    public class ReportDescription
    {
        private ArrayList _Reports = new ArrayList();

        /// <summary>
        /// The element type is given because ArrayList is untyped; without it the serializer could
        /// not read Report elements into Report objects.
        /// </summary>
        [XmlElement("Report", typeof(Report))]
        public ArrayList Reports
        {
            get { return _Reports; }
            set { _Reports = value; }
        }

        /// <summary>
        /// 加载报表描述文件，文件不存在或格式错误时返回null；报表菜单树文件由客户端菜单使用，此处不读取
        /// </summary>
        public static ReportDescription Load(string reportFile, string reportMenuTreeFile)
        {
            // A blank path or a missing file gives null without any attempt to open it.
            if (string.IsNullOrEmpty(reportFile) || !File.Exists(reportFile))
            {
                return null;
            }
            try
            {
                using (FileStream fs = File.OpenRead(reportFile))
                {
                    return (ReportDescription)new XmlSerializer(typeof(ReportDescription)).Deserialize(fs);
                }
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer reports malformed XML as InvalidOperationException, so only that
                // case becomes null; I/O errors such as denied access still propagate.
                return null;
            }
        }

        /// <summary>
        /// 按报表名取报表（忽略大小写及.rdlc后缀）
        /// </summary>
        public Report GetReport(string reportName)
        {
            string name = TrimRdlc(reportName);
            foreach (Report report in _Reports)
            {
                if (string.Equals(TrimRdlc(report.ReportName), name, StringComparison.OrdinalIgnoreCase))
                {
                    return report;
                }
            }
            return null;
        }

        private static string TrimRdlc(string name)
        {
            name = name ?? "";
            // Example: "Sales.RDLC" becomes "Sales", "Sales" stays as is, and null becomes an
            // empty string.
            return name.EndsWith(".rdlc", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 5) : name;
        }
    }
}
