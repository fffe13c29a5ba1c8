/*
 * Imports a night-shift fee statistics spreadsheet that was uploaded as an attachment.
 * ImpYBFStatData resolves the attachment's file path, reads Sheet1 into a DataTable and passes it
 * to BuildYBFStatDataList through DBFunction.ExecTx. The builder matches each data row's
 * department name to an active non-company D_ORGANIZATION record and returns a dictionary keyed by
 * the row's serial number. Any failure, including unmatched departments, comes back as
 * success=false with the exception message rather than as an HTTP error.
 */
using BaseHelper;
using SelvaNo;
using SelvaNo.Base;
using Newtonsoft.Json.Linq;
using PanSchema.DomainObject;
using VelnoNor.FileManipuLation;
using VelnoNor.Models;
using VelnoNor.Service;
using AlveLix;
using AlveLix.DBOperation;
using PanSchemaSimpleExpression;
using System;
using System.Collections.Specialized;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public class ExpendController : BaseApiController
    {
        #region 夜班费统计

        /// <summary>
        /// 导入附件数据
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        [HttpPost]
        public HybridDictionary ImpYBFStatData(JObject p)
        {
            HybridDictionary resDic = new HybridDictionary();
            try
            {
                // The parameters are decrypted by an explicit call here, because this method has
                // no DecryptoParam attribute.
                p = this.DecryptoParam(p, false);
                JToken jt;
                p.TryGetValue("accessoryid", out jt);
                // This early return reports its text under the key "error", whereas the catch
                // below uses "Message".
                if (jt == null)
                {
                    resDic.Add("success", false);
                    resDic.Add("error", " 导入夜班费统计数据(Expend/ImpYBFStatData) ，传递参数不正确。");
                    return resDic;
                }

                string accessoryId = jt.ToString();

                // A non-numeric accessoryid throws here and is turned into a failure result by the
                // catch.
                string fileNameAndDir = this.RunServerFunctionObject.AccessoryFunction.GetFilePath(decimal.Parse(accessoryId));
                if (!File.Exists(fileNameAndDir))
                {
                    throw new Exception("导入文件不存在！");
                }

                DataTable data;
                using (FileStream fs = new FileStream(fileNameAndDir, FileMode.Open))
                {
                    // The reader is always told the file is .xls, and the sheet is read while the
                    // stream is still open.
                    ExcelHelper excelHelper = new ExcelHelper(fs, "", ".xls");
                    data = excelHelper.ExcelToDataTable("Sheet1", true);
                }
                if (data == null || data.Rows.Count == 0)
                {
                    throw new Exception("未读取到数据，请检查导入文件！");
                }
                // ExecTx passes the object array to the builder. An exception thrown by the
                // builder reaches the catch below, so no data is returned for a partly valid
                // sheet.
                object res = this.RunServerFunctionObject.DBFunction.ExecTx(BuildYBFStatDataList, new object[] { data });
                resDic.Add("success", true);
                resDic.Add("data", res);
            }
            catch (Exception ex)
            {
                resDic.Add("success", false);
                resDic.Add("Message", ex.Message);
            }
            return resDic;
        }

        private object BuildYBFStatDataList(object[] obj)
        {
            DataTable sourceDT = (DataTable)obj[0];
            StringBuilder errorInfo = new StringBuilder();
            HybridDictionary resVal = new HybridDictionary();

            // Only records with INVALID='N' and ISCOMPANY='N' can be matched. With none at all,
            // the import stops before reading any row.
            DataTable orgDT = this.RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text,
              $"select  ID,CODE,NAME from D_ORGANIZATION where INVALID='N' and ISCOMPANY='N'").Tables[0];
            if (orgDT.Rows.Count < 1)
            {
                throw new Exception("读取部门信息数据出错，无法继续导入！");
            }
            // Starting at index 3 skips the first three rows of the table. The check below also
            // skips title, header and total rows by the text in column 1.
            for (int i = 3; i < sourceDT.Rows.Count; i++)
            {
                DataRow row = sourceDT.Rows[i];
                // Column 1 holds the serial number, and column 0 is not read.
                string index = row[1].ToString().Trim();//序号
                if (string.IsNullOrWhiteSpace(index) || index.Equals("夜班费统计表") || index.Equals("序号") || index.Equals("合计"))
                {
                    continue;
                }
                string DeptName = row[2].ToString().Trim(); // 科室
                string XiaoYe = row[3].ToString().Trim();//小夜
                string DaYe = row[4].ToString().Trim();//大夜
                string AllYe = row[5].ToString().Trim();//全夜
                string ChuZhen = row[6].ToString().Trim();//出诊
                string HuiZhen = row[7].ToString().Trim();//会诊
                string Others = row[8].ToString().Trim();//其他
                string XiaoJi = row[9].ToString().Trim();//汇总


                HybridDictionary subDic = new HybridDictionary();
                subDic.Add("rowId", index);
                subDic.Add("XiaoYe", XiaoYe);
                subDic.Add("DaYe", DaYe);
                subDic.Add("AllYe", AllYe);
                subDic.Add("ChuZhen", ChuZhen);
                subDic.Add("HuiZhen", HuiZhen);
                subDic.Add("Others", Others);
                subDic.Add("XiaoJi", XiaoJi);
                // Quotes in the name are doubled for the DataTable.Select filter. If several
                // departments share the name, the first one is used.
                DataRow orgData = orgDT.Select(string.Format("name='{0}'", DeptName.Replace("'", "''"))).FirstOrDefault();
                if (orgData != null && !string.IsNullOrWhiteSpace(orgData["ID"].ToString()))
                {
                    subDic.Add("OrgCode", orgData["CODE"].ToString());
                    subDic.Add("OrgName", orgData["NAME"].ToString());
                    subDic.Add("OrgCode_XID", orgData["ID"].ToString());
                }
                else
                {
                    subDic.Add("OrgCode", "");
                    subDic.Add("OrgName", "");
                    subDic.Add("OrgCode_XID", "");
                    // Errors are collected rather than thrown at once, so a single import reports
                    // every unmatched department.
                    errorInfo.AppendLine($"行{index}：找不到名称为'{DeptName}'的部门信息,请检查确认后再导入！");
                }

                // A repeated serial number makes HybridDictionary.Add throw ArgumentException,
                // which fails the whole import.
                resVal.Add(index, subDic);
            }


            if (errorInfo.Length > 0)
            {
                throw new Exception(errorInfo.ToString());
            }
            return resVal;

        }

        #endregion
    }
}
