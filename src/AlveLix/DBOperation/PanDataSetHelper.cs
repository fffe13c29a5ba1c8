/*
 * Converts between DataSet objects and XML strings, handing parsing to a shared helper.
 */
using System.Data;
using System.IO;

namespace AlveLix.DBOperation
{
    /// <summary>
    /// DataSet 与 XML 字符串互转
    /// </summary>
    public static class PanDataSetHelper
    {
        public static DataSet DataTransForm(string dsXml)
        {
            return VelnoNor.Utils.CommonHelper.DataTransForm(dsXml);
        }

        /// <summary>
        /// DataSet 转为不含架构的 XML
        /// </summary>
        public static string DataTransFormNoSchema(DataSet dataSet)
        {
            // A null DataSet yields an empty string; otherwise only the data is written and the
            // schema is left out, so column types are not carried in the text.
            if (dataSet == null) return "";
            StringWriter writer = new StringWriter();
            dataSet.WriteXml(writer, XmlWriteMode.IgnoreSchema);
            return writer.ToString();
        }
    }
}
