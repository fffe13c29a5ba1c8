/*
 * Builds Excel exports and report layout objects for a reporting client. ExportReportToExcel loads
 * the report configuration through Service.ZSReport and computes a layered header. It fetches rows
 * through GetReportDataTable and writes the header, the data and optional statistic rows into an
 * Aspose.Cells worksheet. ResponseFile then sends the workbook as an xlsx attachment. loadReport
 * assembles a PanRDL from the ZS_Report page configuration and its parameter and dataset tables,
 * while loadReportCellData runs the report's stored procedure, expands each grid's Detail row to
 * one row per data row and replaces cell expressions with their evaluated values.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using AlveLix;
using AlveLix.DBOperation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using VelnoNor.Models;
using VelnoNor.Models.ZSReport;
using PanServerExternalFunction;
using BaseHelper;

using System.Net.Http.Headers;

using System.Linq;
using System.Net.Http.Formatting;
using System.Web;
using Aspose.Cells;
using VelnoNor.Models.RDL;
using PanSchemaSimpleExpression;

namespace VelnoNor.Controllers
{
    public partial class ZSReportController : BaseApiController
    {
        /// <summary>
        /// 导出报表到Excel
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        [DecryptoParam]
        public HttpResponseMessage ExportReportToExcel(JObject param)
        {
            // Declared outside the try so the finally block can close whichever stream the try or
            // the catch branch created.
            MemoryStream ms = null;

            try
            {

                // JObject.GetValue returns null for a missing key, so a request without ReportId
                // or ReportName throws here and ends in the error workbook built by the catch
                // block.
                string reportId = param.GetValue("ReportId").ToString();
                string reportName = param.GetValue("ReportName").ToString();

                #region 获取报表信息

                HybridDictionary para = new HybridDictionary();

                bool status = true;
                List<ZSReportDataColumn> dataCloumn = new List<ZSReportDataColumn>();
                List<ZSReportHeadColumn> reportHeadCol = new List<ZSReportHeadColumn>();
                List<ZSReportRestriction> restriction = new List<ZSReportRestriction>();
                List<ZSReportDrillingParams> reportDrillingParams = new List<ZSReportDrillingParams>();
                //存放多级统计列
                ArrayList mulitStatisticInfo = new ArrayList();

                List<HybridDictionary> reportRdata = new List<HybridDictionary>();
                // The configuration lists are filled through ref arguments, and reportId itself is
                // passed by ref, so it can be replaced.
                Service.ZSReport.GetReportConfig(ref reportId, reportName, RunServerFunctionObject, ref status, ref dataCloumn, ref reportHeadCol, ref restriction, ref reportDrillingParams, ref mulitStatisticInfo, ref reportRdata);

                #endregion
                // The head columns are sorted before CalcZSReportHeadCellInfo receives them, so
                // the header layout and the order of headNames follow this comparison.
                reportHeadCol.Sort(Service.ZSReport.GetZSReportHeadColumnComparison());
                License Excelicense = new License();
                // The license is set before the workbook is created so the output is not produced
                // in Aspose evaluation mode.
                Excelicense.SetLicense("Aspose.Total.lic");

                Workbook w = new Workbook();

                Worksheet w_Sheet = w.Worksheets[0];

                Cells cells = w_Sheet.Cells;

                CellsFactory cellFactory = new CellsFactory();

                Style style = w.CreateStyle();
                int rows = 0;

                List<string> headNames = new List<string>();
                // headNames receives the leaf column names in output order, and rows receives the
                // number of header rows; data is written starting at row index rows. For example,
                // with a two-level header, rows is 2 and the first data row lands at index 2.
                List<ZSReportHeadCellInfo> colTextListinfo = Service.ZSReport.CalcZSReportHeadCellInfo(reportHeadCol, out headNames, out rows);

                #region 从后台获取数据
                // Reuses the same request body; the "Result" entry must be a List of
                // HybridDictionary whose keys are the head names.
                R rdata = GetReportDataTable(param);
                List<HybridDictionary> returndata = (List<HybridDictionary>)rdata["Result"];
                #endregion

                #region excel报表 填充报表头字段
                Style centerstyle;
                for (int i = 0; i < headNames.Count; ++i)
                {
                    string colName = headNames[i].ToString();

                    // First throws when no HeadText equals colName, which sends the request to the
                    // catch block instead of skipping the column.
                    ZSReportHeadColumn col_Info = reportHeadCol.First(a => a.HeadText.ToString() == colName);

                    //对齐方式和单元格的宽度

                    if (col_Info != null)
                    {

                        //列宽
                        if (col_Info.HeadWidth.Contains("td-wd td-wd-") == true)
                        {
                            // A class such as "td-wd td-wd-120" yields 120 and a column width of
                            // 620 pixels; a non-numeric suffix leaves the column width unchanged.
                            string htmlWidth = col_Info.HeadWidth.Replace("td-wd td-wd-", "");
                            int widthOnExcel = 0;
                            if (int.TryParse(htmlWidth, out widthOnExcel))
                            {
                                cells.SetColumnWidthPixel(i, widthOnExcel+500);
                            }
                        }
                        else
                        {
                            // Columns without the width class get a fixed 500 pixels.
                            cells.SetColumnWidthPixel(i, 500);
                        }

                        //对列设置对齐方式
                        Style colStyle = cellFactory.CreateStyle();
                        // Centered is the default; only the tokens text-left/left and
                        // text-right/right change the horizontal alignment, and StyleFlag.All
                        // applies every attribute of colStyle to the whole column.
                        colStyle.HorizontalAlignment = TextAlignmentType.Center;
                        colStyle.VerticalAlignment = TextAlignmentType.Center;
                        if (col_Info.AlignType == "text-left" || col_Info.AlignType == "left")
                        {
                            colStyle.HorizontalAlignment = TextAlignmentType.Left;
                        }
                        else if (col_Info.AlignType == "text-right" || col_Info.AlignType == "right")
                        {
                            colStyle.HorizontalAlignment = TextAlignmentType.Right;
                        }
                        StyleFlag styleFlag = new StyleFlag();
                        styleFlag.All = true;
                        cells.Columns[i].ApplyStyle(colStyle, styleFlag);

                    }


                    // Each value is written as text, so Excel stores numbers as strings. A row
                    // that lacks the key yields null from the HybridDictionary, and the ToString
                    // call throws.
                    for (int j = 0; j < returndata.Count; j++)
                    {
                        HybridDictionary dicInOneRow = returndata[j];

                        cells[j + rows, i].PutValue(dicInOneRow[colName].ToString());

                    }
                }

                // This is the header style; it is set per cell after the merge, so header cells
                // stay centered whatever alignment their column received.
                centerstyle = cellFactory.CreateStyle();
                centerstyle.HorizontalAlignment = TextAlignmentType.Center;
                centerstyle.VerticalAlignment = TextAlignmentType.Center;


                // Each header cell is written at its top-left position and merged across RowSpan
                // by ColSpan, which lets a parent header span several leaf columns.
                foreach (ZSReportHeadCellInfo head in colTextListinfo)
                {
                    cells[head.RowIdx, head.ColIdx].PutValue(head.HeadName);
                    cells.Merge(head.RowIdx, head.ColIdx, head.RowSpan, head.ColSpan);
                    cells[head.RowIdx, head.ColIdx].SetStyle(centerstyle);
                }

                #endregion
                // Each statistic gets its own row at returndata.Count + i + rows + 1, leaving one
                // blank row after the data. For example, with rows 2 and 10 data rows at indices 2
                // to 11, the first statistic goes to index 13.
                for (int i = 0; i < mulitStatisticInfo.Count; i++)
                {
                    HybridDictionary statisticInfoHash = (HybridDictionary)mulitStatisticInfo[i];
                    // The type and the comma-separated column list are lowercased, so both the
                    // type and the column names match head names without regard to case.
                    string statisticalType = statisticInfoHash["type"].ToString().ToLower();//统计方式  Sum 合计 Avg 平均值 MIN 最小值 Max 最大值
                    string columnList = statisticInfoHash["columnlist"].ToString().ToLower();
                    string[] columnListArr = columnList.Split(",".ToCharArray());
                    // Holds the running result per column index for this statistic only.
                    ConcurrentDictionary<int, double> currValue = new ConcurrentDictionary<int, double>();
                    for (int j = 0; j < headNames.Count; j++)
                    {
                        if (!columnListArr.Contains(headNames[j].ToLower()))
                        {
                            continue;
                        }
                        // Counts the non-empty cells of this column; cnt reports this count, and
                        // avg divides by it.
                        int valueCount = 0;
                        for (int m = 0; m < returndata.Count; m++)
                        {
                            HybridDictionary dicInOneRow = returndata[m];
                            if (dicInOneRow[headNames[j]].ToString().Length > 0)
                            {
                                valueCount++;
                            }
                            // Text that does not parse leaves result at 0, so non-numeric cells
                            // add 0 to sums and can pull min down to 0.
                            double result = 0;
                            if (statisticalType != "cnt")
                                Double.TryParse(dicInOneRow[headNames[j]].ToString(), out result);

                            // all is a plain sum: the first row inserts its value, and later rows
                            // add to it.
                            if (statisticalType == "all")
                                currValue.AddOrUpdate(j, result, (a, b) => b + result);
                            else if (statisticalType == "avg")
                            {
                                // avg sums every row and divides by valueCount on the last row.
                                // For example, "2", "" and "4" sum to 6 with a valueCount of 2,
                                // giving 3. Blank cells add 0 and are not counted; if every cell
                                // is blank, 0 divided by 0 gives NaN.
                                currValue.AddOrUpdate(j, result, (a, b) => b + result);
                                if (m == returndata.Count - 1)
                                {
                                    currValue.AddOrUpdate(j, result, (a, b) => b / valueCount);
                                }
                            }
                            else if (statisticalType == "min")
                                currValue.AddOrUpdate(j, result, (a, b) => b = b < result ? b : result);
                            else if (statisticalType == "max")
                                currValue.AddOrUpdate(j, result, (a, b) => b = b > result ? b : result);
                        }
                        // cnt is stored once after the scan, so it is present even when there are
                        // no data rows.
                        if (statisticalType == "cnt")
                            currValue.AddOrUpdate(j, valueCount, (a, b) => b = valueCount);
                    }
                    // Column 0 carries the label, so a value computed for column 0 is not written.
                    for (int j = 0; j < headNames.Count; j++)
                    {
                        if (j == 0)
                        {
                            // Types other than the five handled below are labelled "---".
                            string mulitStatisticTitle = "---";
                            switch (statisticalType)
                            {
                                case "all":
                                    mulitStatisticTitle = "合计值";
                                    break;
                                case "avg":
                                    mulitStatisticTitle = "平均值";
                                    break;
                                case "min":
                                    mulitStatisticTitle = "最小值";
                                    break;
                                case "max":
                                    mulitStatisticTitle = "最大值";
                                    break;
                                case "cnt":
                                    mulitStatisticTitle = "计数值";
                                    break;
                            }
                            cells[returndata.Count + i + rows + 1, j].PutValue(mulitStatisticTitle);
                        }
                        else
                        {
                            double result = 0;
                            // Columns not in the list, and non-cnt columns with no data rows, have
                            // no entry and stay empty.
                            if (currValue.TryGetValue(j, out result))
                            {
                                string resultStr = "";
                                // Counts print without decimals; other results are rounded and
                                // printed with two decimals, so 3.14159 becomes "3.14".
                                if (statisticalType == "cnt")
                                    resultStr = Math.Round(result, 2).ToString("f0");
                                else
                                    resultStr = Math.Round(result, 2).ToString("f2");
                                cells[returndata.Count + i + rows + 1, j].PutValue(resultStr);
                            }
                        }
                    }

                }
                // Runs after every value is written so the widths reflect the final contents.
                w_Sheet.AutoFitColumns();
                //结果

                ms = w.SaveToStream();
                byte[] bt = ms.ToArray();

                return ResponseFile("报表", bt);
            }
            catch (Exception e)
            {
                // Any failure still returns an xlsx file with status OK; its first cell carries
                // the exception message instead of an HTTP error.
                License Excelicense = new License();
                Excelicense.SetLicense("Aspose.Total.lic");

                Workbook w = new Workbook();

                Worksheet w_Sheet = w.Worksheets[0];

                Cells cells = w_Sheet.Cells;
                w_Sheet.AutoFitColumns();
                w_Sheet.Cells[0, 0].PutValue("导出数据失败！发生错误：" + e.Message);

                ms = w.SaveToStream();
                byte[] bt = ms.ToArray();
                return ResponseFile("报表", bt);
            }
            finally
            {
                // The bytes were already copied with ToArray, so closing the stream does not
                // affect the response.
                if (ms != null)
                    ms.Close();
            }

        }

        /// <summary>
        /// Wraps workbook bytes as an OK response with the xlsx MIME type and an attachment
        /// disposition. The file name is fileName + "_yyyyMMdd_HHmmss" + ".xlsx", built from the
        /// server clock and URL-encoded as UTF-8 so that non-ASCII names survive in the header.
        /// </summary>
        private HttpResponseMessage ResponseFile(string fileName, byte[] fileData)
        {
            MemoryStream ms = null;
            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            try
            {
                string fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                response.Content = new ByteArrayContent(fileData);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(fileType);
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");

                response.Content.Headers.ContentDisposition.DispositionType = "attachment";
                response.Content.Headers.ContentDisposition.FileName = HttpUtility.UrlEncode(fileName + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".xlsx", System.Text.Encoding.UTF8);
                return response;

            }
            catch (Exception e)
            {
                License Excelicense = new License();
                Excelicense.SetLicense("Aspose.Total.lic");

                Workbook w = new Workbook();

                Worksheet w_Sheet = w.Worksheets[0];

                Cells cells = w_Sheet.Cells;
                w_Sheet.AutoFitColumns();
                w_Sheet.Cells[0, 0].PutValue("导出数据失败！发生错误：" + e.Message);

                ms = w.SaveToStream();
                byte[] bt = ms.ToArray();
                string fileType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                // On failure the body and headers are assigned again from fileData with the same
                // type and disposition.
                response.Content = new ByteArrayContent(fileData);
                response.Content.Headers.ContentType = new MediaTypeHeaderValue(fileType);
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");

                response.Content.Headers.ContentDisposition.DispositionType = "attachment";
                response.Content.Headers.ContentDisposition.FileName = HttpUtility.UrlEncode(fileName + DateTime.Now.ToString("_yyyyMMdd_HHmmss") + ".xlsx", System.Text.Encoding.UTF8);

                return response;
            }
            finally
            {
                if (ms != null)
                    ms.Close();
            }
        }


        /// <summary>
        /// 加载报表
        /// </summary>
        /// <param name="p">
        /// reportId :报表ID 当前为-1时返回空的报表对象
        /// </param>
        /// <returns></returns>
        [HttpPost]
        [DecryptoParam]
        [AllowAnonymous]
        public R loadReport(JObject p)
        {
            // The report ID "-1" returns an empty PanRDL for a new report without touching the
            // database.
            string reportId = p.GetValue("reportId").ToString();

            if (reportId == "-1")
            {
                PanRDL rdl_ = new PanRDL();
                return R.Success().Put("report", rdl_);
            }


            // The layout comes from ZS_Report.pageConfig; parameters and datasets are then
            // overwritten from their own tables.
            PanRDL rdl = queryPanRDL(reportId);
            rdl.DataSoruceParameters = queryRDLParameters(reportId);
            rdl.AllDataSets = queryRDLDataSets(reportId);
            // The center section from the page configuration is replaced by a new region of height
            // 500, keeping only its grids, which queryRDLGridViews reads from ZS_Report a second
            // time.
            rdl.CenterSection = new PanRDLRegionPattern();
            rdl.CenterSection.Height = 500;
            rdl.CenterSection.AllGridViews = queryRDLGridViews(reportId);
            return R.Success().Put("report", rdl);
        }
        /// <summary>
        /// Returns the report layout with the expressions in its grids replaced by values. Non-grid
        /// result tables supply first-row fields to header and footer cells, and each table bound
        /// to a grid expands that grid's Detail row to one row per data row, with each detail cell
        /// evaluated against its own row.
        /// </summary>
        [HttpPost]
        [DecryptoParam]
        public R loadReportCellData(JObject p)
        {
            //报表ID
            string reportId = p.GetValue("reportId").ToString();

            // The record ID is the only parameter passed to the stored procedure.
            string currentRecordId = p.GetValue("CurrentWindowRecordID").ToString();


            // Only the first data source row is used; a report with no data source throws on
            // Rows[0].
            string sql_Text = "select ID,Name,DataSourceType,SQLString from ZS_Report_DataSource where ReportID=" + SafeReportId(reportId);

            DataTable table_ = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql_Text).Tables[0];
            IPanExternalDbParameters parameters = RunServerFunctionObject.DBFunction.CreateParameters();
            parameters.AddWithValue("CurrentWindowRecordID", currentRecordId);
            //默认只存在了一条数据源 获取数据源

            string result_sql = table_.Rows[0]["SQLString"].ToString();
            // SQLString is run as a stored procedure name. Its result tables are looked up by
            // TableName, so each grid's dataSourceName must match one of them.
            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.StoredProcedure, result_sql, parameters);


            PanRDL rdl = queryPanRDL(reportId);
            rdl.CenterSection = new PanRDLRegionPattern();
            rdl.CenterSection.Height = 500;
            rdl.CenterSection.AllGridViews = queryRDLGridViews(reportId);



            // Tables bound to grids are detail sources and are kept out of the single-row field
            // collections built below.
            List<string> detailDataSourceName = new List<string>();

            rdl.CenterSection.AllGridViews.ForEach(a =>
            {
                if (a.dataSourceName != "")
                {
                    detailDataSourceName.Add(a.dataSourceName);
                }
            });

            List<FieldToValueCollection> fieldToValueList = new List<FieldToValueCollection>();

            // Every other table becomes a field collection named after the table and holding its
            // first row only. An empty table still supplies its field names with null values, so
            // expressions can resolve them.
            foreach (DataTable table in ds.Tables)
            {
                if (detailDataSourceName.Contains(table.TableName))
                {
                    continue;
                }
                if (table.Rows.Count > 0)
                {
                    FieldToValueCollection fValueList = new FieldToValueCollection(table.TableName);
                    DataRow row_ = table.Rows[0];
                    foreach (DataColumn col in table.Columns)
                    {
                        // The column's CLR type is mapped to a PanExpressionValueType name, and
                        // Enum.Parse throws if the mapped name is not a member.
                        FieldToValue value = new FieldToValue(col.ColumnName, (PanExpressionValueType)Enum.Parse(typeof(PanExpressionValueType), GetExpDataTypeNameString(col.DataType)), row_[col.ColumnName]);
                        fValueList.Add(value);
                    }
                    fieldToValueList.Add(fValueList);
                }
                else
                {
                    FieldToValueCollection fValueList = new FieldToValueCollection(table.TableName);
                    foreach (DataColumn col in table.Columns)
                    {
                        FieldToValue value = new FieldToValue(col.ColumnName, (PanExpressionValueType)Enum.Parse(typeof(PanExpressionValueType), GetExpDataTypeNameString(col.DataType)), null);
                        fValueList.Add(value);
                    }
                    fieldToValueList.Add(fValueList);
                }
            }

            // Expands each bound grid before evaluation so that every data row has its own detail
            // row and cells.
            rdl.CenterSection.AllGridViews.ForEach(a =>
            {
                if (a.dataSourceName != "")
                {
                    // This list position is also compared with RowIndex values, so rows must be
                    // stored in RowIndex order starting at 0; a grid without a Detail row gets -1
                    // and throws at a.Rows[-1].
                    int detailRowIndex = a.Rows.FindIndex(row => row.Type == "Detail");
                    DataTable table = ds.Tables[a.dataSourceName];

                    // At least one detail row is kept even for an empty table. With 5 data rows, 4
                    // copies are added and every later row shifts down by 4.
                    int addRow = Math.Max(table.Rows.Count, 1);


                    a.Rows.ForEach(row =>
                    {
                        if (row.RowIndex > detailRowIndex)
                        {
                            row.RowIndex = row.RowIndex + addRow - 1;
                        }
                    });
                    //明细行上下移动DetailRow.RowIndex- detailRowIndex 为序号值

                    PanRDLDataGridViewRow detailRow = a.Rows[detailRowIndex];
                    List<PanRDLDataGridViewRow> detailRows = new List<PanRDLDataGridViewRow>();

                    for (int j = 0; j < addRow - 1; j++)
                    {
                        // The JSON round trip produces an independent copy, so edits to one detail
                        // row do not reach the others.
                        PanRDLDataGridViewRow row_ = JsonConvert.DeserializeObject<PanRDLDataGridViewRow>(JsonConvert.SerializeObject(detailRow));
                        // The copies take the row indices right after the template, continuing
                        // from detailRowIndex + 1.
                        row_.RowIndex = row_.RowIndex + j + 1;
                        detailRows.Add(row_);
                    }

                    a.Rows.InsertRange(detailRowIndex + 1, detailRows);

                    //单元格上下交替

                    a.Cells.ForEach(cell =>
                    {
                        // Cells below the detail row move down together with their span bounds, so
                        // merged ranges keep their shape.
                        if (cell.RowIndex > detailRowIndex)
                        {
                            cell.RowIndex = cell.RowIndex + addRow - 1;

                            cell.StartCellRowIndex = cell.StartCellRowIndex + addRow - 1;
                            cell.MaxRowIndex = cell.MaxRowIndex + addRow - 1;
                        }
                    });

                    List<PanRDLDataGridViewCell> addCells = new List<PanRDLDataGridViewCell>();

                    for (int i = 0; i < addRow - 1; i++)
                    {
                        a.Columns.ForEach(col =>
                        {
                            // Every column must have a cell on the detail row to serve as the
                            // template for its copies.
                            PanRDLDataGridViewCell cell = a.Cells.Find(cell_ => cell_.RowIndex == detailRowIndex && cell_.ColumnIndex == col.ColumnIndex);


                            PanRDLDataGridViewCell cell_n = JsonConvert.DeserializeObject<PanRDLDataGridViewCell>(JsonConvert.SerializeObject(cell));

                            // Restores the original grid reference on the copy, which the JSON
                            // round trip does not preserve as the same instance.
                            cell_n.DataGridView = cell.DataGridView;

                            cell_n.RowIndex = detailRowIndex + i + 1;

                            cell_n.StartCellRowIndex = detailRowIndex + i + 1;
                            cell_n.MaxRowIndex = detailRowIndex + i + 1;

                            addCells.Add(cell_n);
                        });
                    }

                    // The copies are inserted after the last column-0 cell of the detail row,
                    // which keeps the cells in row order; if no such cell exists, the index is -1
                    // and they go to the front.
                    int insertIndex = a.Cells.FindLastIndex(cell => cell.RowIndex == detailRowIndex && cell.ColumnIndex == 0);

                    a.Cells.InsertRange(insertIndex + 1, addCells);
                }
            });


            // Only grids with showType "Table" are evaluated; other grids are returned as expanded
            // but unevaluated.
            rdl.CenterSection.AllGridViews.ForEach(grid =>
            {

                if (grid.showType == "Table")
                {
                    // GridHidden holds an expression evaluated against the first-row fields; a
                    // failed evaluation hides the grid.
                    if (grid.GridHidden != "")
                    {
                        object value = null;
                        string errorString = "";
                        PanExpressionValueType valueType = PanExpressionValueType.Object;

                        bool status = RunServerFunctionObject.SystemFunction.RunServerExpression(grid.GridHidden, null, fieldToValueList, PanExpressionRunType.ReportCellExression, ref value, ref valueType, ref errorString);
                        if (status == true)
                        {
                            grid.GridHidden = value.ToString();
                        }
                        else
                        {
                            grid.GridHidden = "True";
                        }
                    }

                    // The comparison uses the exact string "True", which is what bool true
                    // produces through ToString.
                    if (grid.GridHidden != "True")
                    {
                        int detailRowIndex = grid.Rows.FindIndex(row => row.Type == "Detail");

                        grid.Cells.ForEach(a =>
                        {
                            //排除掉空的值
                            if (a.Text != "")
                            {
                                // Header and footer cells are evaluated against the first-row
                                // fields of the non-grid tables.
                                if (grid.Rows.Find(row => row.RowIndex == a.RowIndex).Type != "Detail")
                                {
                                    object value = null;
                                    string errorString = "";
                                    PanExpressionValueType valueType = PanExpressionValueType.Object;

                                    bool status = RunServerFunctionObject.SystemFunction.RunServerExpression(a.Text, null, fieldToValueList, PanExpressionRunType.ReportCellExression, ref value, ref valueType, ref errorString);
                                    if (status == true)
                                    {
                                        a.Text = value.ToString();
                                    }
                                    else
                                    {
                                        // A failed expression is shown in the cell as "ERROR:"
                                        // followed by the message.
                                        a.Text = "ERROR:" + errorString;
                                    }
                                }
                                else
                                {
                                    //为明细区域//找到后台加载对应的数据
                                    int dataIndex = a.RowIndex - detailRowIndex;

                                    DataTable table = ds.Tables[grid.dataSourceName];

                                    // For an empty table, the single detail row keeps its
                                    // expression text unevaluated.
                                    if (table.Rows.Count > 0)
                                    {
                                        DataRow row_ = table.Rows[dataIndex];
                                        FieldToValueCollection fValueList = new FieldToValueCollection(table.TableName);
                                        foreach (DataColumn col in table.Columns)
                                        {
                                            FieldToValue fieldValue = new FieldToValue(col.ColumnName, (PanExpressionValueType)Enum.Parse(typeof(PanExpressionValueType), GetExpDataTypeNameString(col.DataType)), row_[col.ColumnName]);
                                            fValueList.Add(fieldValue);
                                        }

                                        object value = null;
                                        string errorString = "";
                                        PanExpressionValueType valueType = PanExpressionValueType.Object;

                                        // A detail cell sees only its own row's fields, not the
                                        // first-row collections of the other tables.
                                        bool status = RunServerFunctionObject.SystemFunction.RunServerExpression(a.Text, null, fValueList, PanExpressionRunType.ReportCellExression, ref value, ref valueType, ref errorString);
                                        if (status == true)
                                        {
                                            a.Text = value.ToString();
                                        }
                                        else
                                        {
                                            a.Text = "ERROR:" + errorString;
                                        }
                                    }
                                }
                            }
                        });
                    }
                }
            });

            R resultR = R.Success().Put("report", rdl);

            return resultR;
        }



        /// <summary>
        /// Reads the ZS_Report row; throws when no row has the ID. When pageConfig is non-empty,
        /// the deserialized layout replaces the new object, so the Name from the column is kept
        /// only when pageConfig is empty.
        /// </summary>
        private PanRDL queryPanRDL(string reportId)
        {
            string sql_ = "select * from ZS_Report where ID=" + SafeReportId(reportId);
            DataTable dt = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, sql_).Tables[0];
            DataRow dr = dt.Rows[0];

            string pageConfig_ = dr["pageConfig"].ToString();

            PanRDL rdl = new PanRDL();
            rdl.Name = dr["Name"].ToString();
            if (pageConfig_ != "")
            {
                rdl = JsonConvert.DeserializeObject<PanRDL>(pageConfig_);
            }

            return rdl;



        }

        /// <summary>
        /// Builds one parameter per ZS_Report_DataSource_Param row. ID and Type must be integer
        /// text or int.Parse throws, and the mixed-case column names resolve because DataRow
        /// lookups fall back to case-insensitive matching.
        /// </summary>
        private List<PanRDLParameter> queryRDLParameters(string reportId)
        {
            List<PanRDLParameter> parameters = new List<PanRDLParameter>();

            string param_ = "select ID,TYPE,DATATYPE,PARAMNAME  from ZS_Report_DataSource_Param where ReportID=" + SafeReportId(reportId);
            DataTable paramDt = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, param_).Tables[0];

            foreach (DataRow row_ in paramDt.Rows)
            {
                PanRDLParameter parameter = new PanRDLParameter();
                parameter.ID = int.Parse(row_["ID"].ToString());
                parameter.ParamName = row_["ParamName"].ToString();
                parameter.ValueType = row_["DataType"].ToString();
                parameter.ParameterType = int.Parse(row_["Type"].ToString());
                parameters.Add(parameter);
            }

            return parameters;
        }

        /// <summary>
        /// Builds one dataset per ZS_Report_DataSource row, attaching the fields whose DataSourceID
        /// equals that row's ID through DataTable.Select. DateTimeExpression is renamed to
        /// DateExpression before the type mapping, and an unmapped type name makes Enum.Parse
        /// throw.
        /// </summary>
        private List<PanRDLDataSet> queryRDLDataSets(string reportId)
        {
            List<PanRDLDataSet> sets = new List<PanRDLDataSet>();


            string table_Text = "select ID,Name,DataSourceType,SQLString from ZS_Report_DataSource where ReportID=" + SafeReportId(reportId);
            string col_Text = "select ID,ColumnName,DataType,DataSourceID from ZS_Report_DataColumn where ReportID=" + SafeReportId(reportId);

            DataTable table_ = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, table_Text).Tables[0];
            DataTable col_ = RunServerFunctionObject.DBFunction.DataSetCreate(System.Data.CommandType.Text, col_Text).Tables[0];
            foreach (DataRow row_ in table_.Rows)
            {
                PanRDLDataSet set = new PanRDLDataSet();
                set.ID = int.Parse(row_["ID"].ToString());
                set.Name = row_["Name"].ToString();
                set.SQLString = row_["SQLString"].ToString();
                set.DataSourceType = row_["DataSourceType"].ToString();
                DataRow[] cols = col_.Select("DataSourceID=" + row_["ID"].ToString());

                for (int i = 0; i < cols.Length; i++)
                {
                    PanRDLField field = new PanRDLField();
                    field.Name = cols[i]["ColumnName"].ToString();

                    string dty = cols[i]["DataType"].ToString();

                    if (dty == "DateTimeExpression")
                    {
                        dty = "DateExpression";
                    }

                    field.ValueType = (PanExpressionValueType)Enum.Parse(typeof(PanExpressionValueType), GetExpDataTypeNameString(dty));

                    set.Fields.Add(field);
                }

                sets.Add(set);
            }
            return sets;
        }

        /// <summary>
        /// 报表页面配置（ZS_Report.pageConfig）中保存的表格
        /// </summary>
        private List<PanRDLDataGridView> queryRDLGridViews(string reportId)
        {
            // Reads the layout again and returns an empty list when it has no center section, so
            // callers can iterate the result.
            PanRDL rdl = queryPanRDL(reportId);
            return rdl.CenterSection == null ? new List<PanRDLDataGridView>() : rdl.CenterSection.AllGridViews;
        }

        /// <summary>
        /// 报表ID只允许为数字
        /// </summary>
        private static string SafeReportId(string reportId)
        {
            // Only text that parses as a long passes, and its normalized digits are what get
            // concatenated into SQL. For example, "007" becomes "7", and "abc" throws
            // ArgumentException.
            long id;
            if (!long.TryParse(reportId, out id))
            {
                throw new ArgumentException("reportId");
            }
            return id.ToString();
        }
    }
}
