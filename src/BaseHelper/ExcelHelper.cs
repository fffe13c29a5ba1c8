/*
 * Reads one worksheet of an Excel file into a DataTable. The constructor only stores the stream,
 * name and extension. ExcelToDataTable chooses a reader by extension, finds the sheet by name,
 * rewinds and skips forward to it, builds columns from the first row, and then copies each row.
 */
using System;
using System.Data;
using System.IO;
using ExcelDataReader;

namespace BaseHelper
{
    /// <summary>
    /// Excel 文件（.xls/.xlsx）读取为数据表
    /// </summary>
    public class ExcelHelper
    {
        private readonly Stream stream;
        private readonly string fileName;
        private readonly string ext;

        /// <param name="stream">文件流（读取后关闭）</param>
        /// <param name="fileName">文件名</param>
        /// <param name="ext">扩展名，.xls 或 .xlsx</param>
        public ExcelHelper(Stream stream, string fileName, string ext)
        {
            this.stream = stream;
            this.fileName = fileName;
            this.ext = ext;
        }

        /// <summary>
        /// 读取工作表（找不到该名称时取第一个工作表）
        /// </summary>
        /// <param name="sheetName">工作表名称</param>
        /// <param name="isFirstRowColumn">第一行是否为列名</param>
        public DataTable ExcelToDataTable(string sheetName, bool isFirstRowColumn)
        {
            // Only ".xls", in any letter case, uses the binary reader; every other extension goes
            // to the Open XML reader.
            using (IExcelDataReader reader = string.Equals(ext, ".xls", StringComparison.OrdinalIgnoreCase)
                ? ExcelReaderFactory.CreateBinaryReader(stream) : ExcelReaderFactory.CreateOpenXmlReader(stream))
            {
                int sheetIndex = 0;
                // The loop moves to the next sheet after each name check; if no name matches,
                // sheetIndex stays 0 and the first sheet is read.
                for (int i = 0; i < reader.ResultsCount; i++, reader.NextResult())
                {
                    if (reader.Name == sheetName)
                    {
                        sheetIndex = i;
                        break;
                    }
                }
                // Reset rewinds to the first sheet so that the skip loop below moves exactly
                // sheetIndex sheets forward.
                reader.Reset();
                for (int i = 0; i < sheetIndex; i++)
                {
                    reader.NextResult();
                }

                DataTable data = new DataTable(reader.Name);
                bool first = true;
                while (reader.Read())
                {
                    if (first)
                    {
                        first = false;
                        for (int c = 0; c < reader.FieldCount; c++)
                        {
                            string name = isFirstRowColumn ? Convert.ToString(reader.GetValue(c)) : "";
                            // Blank or repeated headers get positional names: headers A, blank, A
                            // become A, Column1, Column2.
                            data.Columns.Add(string.IsNullOrEmpty(name) || data.Columns.Contains(name) ? "Column" + c : name);
                        }
                        if (isFirstRowColumn)
                        {
                            // In header mode the first row only names the columns; otherwise it
                            // falls through and is also stored as data under Column0, Column1 and
                            // so on.
                            continue;
                        }
                    }
                    DataRow row = data.NewRow();
                    // The column count is fixed by the first row, so later cells beyond it are
                    // dropped; null cells become DBNull.
                    for (int c = 0; c < reader.FieldCount && c < data.Columns.Count; c++)
                    {
                        row[c] = reader.GetValue(c) ?? DBNull.Value;
                    }
                    data.Rows.Add(row);
                }
                return data;
            }
        }
    }
}
