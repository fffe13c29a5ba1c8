/*
 * Serves read-only annual statistics for one unit (comCode) and one year (annualCode):
 * procurement, business-travel trip counts drilled down from province to city to county, and
 * official vehicle operation. Each public action decrypts its JSON argument, states which named
 * parameter fills which numbered placeholder of a SQL template, and hands both to GetDataBySQL.
 * That helper reads and converts every parameter through GetAPIInParamaterValue, formats the SQL
 * and runs it through GetSQLDataToJsonArrayList, which turns the first result table into per-row
 * dictionaries with lowercased keys. Every action answers with the same success/error/data
 * dictionary, and errors raised inside the helpers' try blocks become success=false with an empty
 * data list.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public partial class BDAController : BaseApiController
    {
        #region 采购
        /// <summary>
        /// 读取单位年度采购执行情况统计数据
        /// </summary>
        /// <param name="p">参数为加密后的字符转，结构如下：
        /// {"Param":{"comCode":"测试单位1","annualCode":"220104"}}
        /// </param>
        /// <returns>返回HashMap数据类型，具体用法参照.net 文档。返回的字段如下：
        ///     success:bool,
        ///     error:string，
        ///     data:ArrayList 根据具体接口定义
        /// </returns>
        [HttpPost]
        public HybridDictionary GetProcurementStatData(JObject p)
        {
            p = DecryptoParam(p, false);
            string errPrefix = " 读取单位年度采购执行情况统计数据";
            // 入参设置
            List<Tuple<int, string, TypeCode>> paramDef = new List<Tuple<int, string, TypeCode>>();
            // Item1 is the placeholder index in the SQL template, so comCode fills {0} and
            // annualCode fills {1}.
            paramDef.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            paramDef.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            // SQL
            string sql = "select *  from ZS_BDA_Procurement where ComCode='{0}' and AnnualCode='{1}'";
            // With oneRow false, data is the full row list, even when only one row matches.
            return GetDataBySQL(p, errPrefix, sql, paramDef, false);
        }
        #endregion

        #region 公务
        /// <summary>
        /// 读取单位年度差旅基本情况统计数据(省级)
        /// </summary>
        /// <param name="p">参数为加密后的字符转，结构如下：
        /// {"Param":{"comCode":"测试单位1","annualCode":"220104"}}
        /// </param>
        /// <returns>返回格式如下：
        /// {"success":true,"error":"消息","data":[]}
        /// </returns>
        [HttpPost]
        public HybridDictionary GetTravelStatData(JObject p)
        {
            p = DecryptoParam(p, false);
            string errPrefix = " 读取单位年度差旅基本情况统计数据(省级)";
            // 入参设置
            List<Tuple<int, string, TypeCode>> paramDef = new List<Tuple<int, string, TypeCode>>();
            paramDef.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            paramDef.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            // SQL
            string sql = "select ProvinceCode as id,ProvinceName as name,sum(TripsNumber) as value from ZS_BDA_Travel where ComCode='{0}' and AnnualCode='{1}' group by ProvinceName,ProvinceCode order by value desc";
            // Rows are grouped per province and TripsNumber is summed, aliased as id/name/value
            // and sorted largest first; for example, two rows with 3 and 4 trips to one province
            // yield a single entry with value 7.
            return GetDataBySQL(p, errPrefix, sql, paramDef, false);
        }

        /// <summary>
        ///  读取指定省份的单位年度差旅统计数据(市级)
        /// </summary>
        /// <param name="p">参数为加密后的字符转，结构如下：
        /// {"Param":{"comCode":"测试单位1","annualCode":"220104","provinceCode":"xx地区"}}
        /// </param>
        /// <returns>返回格式如下：
        /// {"success":true,"error":"消息","data":[]}
        /// </returns>
        [HttpPost]
        public HybridDictionary GetTravelStatDataByProvinceCode(JObject p)
        {
            p = DecryptoParam(p, false);
            string errPrefix = " 读取单位年度差旅基本情况统计数据(市级)";
            // 入参设置
            List<Tuple<int, string, TypeCode>> paramDef = new List<Tuple<int, string, TypeCode>>();
            paramDef.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            paramDef.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            paramDef.Add(new Tuple<int, string, TypeCode>(2, "provinceCode", TypeCode.String));
            // SQL
            string sql = "select CityCode as id,CityName as name,sum(TripsNumber) as value from ZS_BDA_Travel where ComCode='{0}' and AnnualCode='{1}'" +
                "  and ProvinceCode='{2}' group by CityName,CityCode order by value desc";
            // Second drill-down level: the provinceCode taken from an id returned by
            // GetTravelStatData narrows the rows, and the sums are grouped per city instead.
            return GetDataBySQL(p, errPrefix, sql, paramDef, false);
        }

        /// <summary>
        /// 读取指定城市的单位年度差旅统计数据(县级)
        /// </summary>
        /// <param name="p">参数为加密后的字符转，结构如下：
        /// {"Param":{"comCode":"测试单位1","annualCode":"220104","cityCode":"xx市"}}
        /// </param>
        /// <returns>返回格式如下：
        /// {"success":true,"error":"消息","data":[]}
        /// </returns>
        [HttpPost]
        public HybridDictionary GetTravelStatDataByCityCode(JObject p)
        {
            p = DecryptoParam(p, false);
            string errPrefix = " 读取单位年度差旅基本情况统计数据(县级)";
            // 入参设置
            List<Tuple<int, string, TypeCode>> paramDef = new List<Tuple<int, string, TypeCode>>();
            paramDef.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            paramDef.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            paramDef.Add(new Tuple<int, string, TypeCode>(2, "cityCode", TypeCode.String));
            // SQL
            string sql = "select CountyCode as id,CountyName as name,sum(TripsNumber) as value from ZS_BDA_Travel where ComCode='{0}' and AnnualCode='{1}'" +
                "  and CityCode='{2}' group by CountyName,CountyCode order by value desc";
            // Third drill-down level: the cityCode from the previous level narrows the rows to one
            // city, and trips are summed per county.
            return GetDataBySQL(p, errPrefix, sql, paramDef, false);
        }
        #endregion

        #region 用车
        /// <summary>
        /// 读取单位年度公务用车运行情况统计数据
        /// </summary>
        /// <param name="p">参数为加密后的字符转，结构如下：
        /// {"Param":{"comCode":"测试单位1","annualCode":"220104"}} 
        /// </param>
        /// <returns>返回格式如下：
        /// {"success":true,"error":"消息","data":{}}
        /// </returns>
        [HttpPost]
        public HybridDictionary GetVehicleStatData(JObject p)
        {
            p = DecryptoParam(p, false);
            string errPrefix = " 读取单位年度公务用车运行情况统计数据";
            // 入参设置
            List<Tuple<int, string, TypeCode>> paramDef = new List<Tuple<int, string, TypeCode>>();
            paramDef.Add(new Tuple<int, string, TypeCode>(0, "comCode", TypeCode.String));
            paramDef.Add(new Tuple<int, string, TypeCode>(1, "annualCode", TypeCode.String));
            // SQL
            string sql = "select *  from ZS_BDA_Vehicle where ComCode='{0}' and AnnualCode='{1}'";
            // oneRow is true, so when a row matches, data is that first row's dictionary rather
            // than an array; with no match it is still an empty list.
            return GetDataBySQL(p, errPrefix, sql, paramDef, true);
        }
        #endregion

        #region L1

        /// <summary>
        /// 读取 xxx 统计数据
        /// </summary>
        /// <param name="p">参数为加密后的字符转，结构如下：
        /// {"Param":{"id":1}}
        /// </param>
        /// <returns>返回HashMap数据类型，具体用法参照.net 文档。返回的字段如下：
        ///     success:bool,
        ///     error:string，
        ///     data:ArrayList 根据具体接口定义
        /// </returns>
        [HttpPost]
        public HybridDictionary GetBudget_xxxx_StatsData(JObject p)
        {
            p = DecryptoParam(p, false);
            string errPrefix = " 读取 xxx 统计数据失败：";
            HybridDictionary resultHash = new HybridDictionary();

            try
            {
                string errMsg = "";
                // The generic overload picks its conversion from the runtime type of this preset
                // value, so the decimal 0 makes the incoming id arrive as a decimal.
                decimal where_id = 0;
                if (!GetAPIInParamaterValue(p, "id", ref where_id, out errMsg)) throw new Exception(errMsg);
                // 查询
                string sql =
                    string.Format(
                        "select * from table where id=" + where_id + "" +
                        " order by id desc ", where_id);

                // where_id is joined into the text directly, so the string.Format call has no
                // placeholders to fill and leaves the text as built.
                ArrayList dataList = GetSQLDataToJsonArrayList(sql);

                resultHash.Add("success", true);
                resultHash.Add("error", "");
                resultHash.Add("data", dataList);
            }
            catch (Exception ex)
            {
                resultHash.Add("success", false);
                resultHash.Add("error", errPrefix + ex.Message);
                resultHash.Add("data", new ArrayList());
            }
            return resultHash;
        }
        #endregion


        #region 通用代码
        /// <summary>
        /// 根据SQL模板执行，返回查询结果
        /// </summary>
        /// <param name="jObject">查询参数</param>
        /// <param name="errPrefix">错误消息前缀</param>
        /// <param name="sqlStr">查询SQL，通过占位符{0}、{1}这样的写法，来表达入参，例如：
        /// select * from table where id='{2}'
        /// 占位符的序号与paramDef中的Item1对应</param>
        /// <param name="paramDef">入参定义 ，元素格式为  new Tuple（int,string,TypeCode）
        /// Item1:传入的顺序输入，也就是以sqlStr中{0}、{1}之类的出现顺序为基准（从0开始）
        /// Item2:入参的参数名
        /// Item3:校验转换的类型</param>
        /// <param name="oneRow">true只回显一行数据，否则返回查询的数组，一般eq查询只传单条数据，用true，一般应该用like的接口，返回所有数据，用false</param>
        /// <returns>返回success、error、data字段</returns>
        private HybridDictionary GetDataBySQL(JObject jObject, string errPrefix,
            string sqlStr, List<Tuple<int, string, TypeCode>> paramDef, bool oneRow = false)
        {
            // The suffix is added once here, so every error message reads as prefix, failure
            // marker, then the exception text.
            errPrefix += "失败：";
            HybridDictionary resultHash = new HybridDictionary();

            try
            {
                string errMsg = "";
                string errMsgTown = "";
                // Keyed by the placeholder index from Item1; a repeated index makes Add throw,
                // which the catch below turns into an error response.
                Dictionary<int, object> paramsOfAPI = new Dictionary<int, object>();
                object tempValue;
                foreach (var pDefItem in paramDef)
                {
                    // A missing or badly typed parameter does not stop the loop: its message is
                    // appended and the loop goes on, so a single response reports every bad
                    // parameter at once. String values that pass have each single quote doubled
                    // before being stored.
                    if (!GetAPIInParamaterValue(jObject, pDefItem.Item2, pDefItem.Item3, out tempValue, out errMsgTown))
                        errMsg += errMsgTown;
                    else paramsOfAPI.Add(pDefItem.Item1, tempValue is string ? ((string)tempValue).Replace("'", "''") : tempValue);
                }
                // Thrown only after all parameters were checked, carrying the combined messages
                // into the catch.
                if (errMsg.Length > 0)
                {
                    throw new Exception(errMsg);
                }
                // Values are passed in ascending key order, and their position in that array
                // decides which {n} they fill, so the keys need to run 0, 1, 2 without gaps; with
                // keys 0 and 2 only, the key-2 value would land in {1}.
                string sql = string.Format(sqlStr, paramsOfAPI.OrderBy(p => p.Key).ToDictionary(p => p.Key, o => o.Value).Values.ToArray());
                ArrayList dataList = GetSQLDataToJsonArrayList(sql);

                resultHash.Add("success", true);
                resultHash.Add("error", "");
                // An empty result falls to the else branch, so data is an empty list even when one
                // row was asked for.
                if (oneRow && dataList.Count > 0)
                    resultHash.Add("data", dataList[0]);
                else
                    resultHash.Add("data", dataList);
            }
            catch (Exception ex)
            {
                resultHash.Add("success", false);
                resultHash.Add("error", errPrefix + ex.Message);
                resultHash.Add("data", new ArrayList());
            }
            return resultHash;
        }

        /// <summary>
        /// （内部入口）根据传入的sql执行，返回查询结果，没有入参
        /// </summary>
        /// <param name="errPrefix">错误消息前缀</param>
        /// <param name="sqlStr">查询SQL</param>
        /// <returns>返回success、error、data字段</returns>
        private HybridDictionary GetDataBySQL(string errPrefix, string sqlStr)
        {
            // Overload without parameters: the caller supplies finished SQL and the response has
            // the same three fields as the templated version.
            errPrefix += "失败：";
            HybridDictionary resultHash = new HybridDictionary();
            try
            {
                ArrayList dataList = GetSQLDataToJsonArrayList(sqlStr);

                resultHash.Add("success", true);
                resultHash.Add("error", "");
                resultHash.Add("data", dataList);
            }
            catch (Exception ex)
            {
                resultHash.Add("success", false);
                resultHash.Add("error", errPrefix + ex.Message);
                resultHash.Add("data", new ArrayList());
            }
            return resultHash;
        }

        /// <summary>
        /// 获取API入参
        /// </summary>
        /// <param name="p">JObject参数</param>
        /// <param name="pName">参数名（不区分大小写）</param>
        /// <param name="pType">返回格式</param>
        /// <param name="pValue">传出参数</param>
        /// <param name="errMsg">传出错误信息</param>
        /// <returns>是否获取成功</returns>
        private bool GetAPIInParamaterValue(JObject p, string pName, TypeCode pType, out object pValue, out string errMsg)
        {
            errMsg = "";
            try
            {
                JToken pToken;
                // The name is matched ignoring case against the top-level properties of the
                // decrypted object, so comCode and COMCODE find the same value; with no match
                // pToken stays null.
                p.TryGetValue(pName, StringComparison.OrdinalIgnoreCase, out pToken);

                if (pToken == null)
                {
                    errMsg = "缺少必要的参数 " + pName + "。";
                    pValue = null;
                    return false;
                }

                // A token that cannot become pType, such as non-numeric text asked for as Decimal
                // or a nested object, throws and is reported through the catch with the expected
                // type name.
                pValue = Convert.ChangeType(pToken, pType);
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "参数 " + pName + " 传值不正确，类型应为 " + pType.ToString() + ":" + ex.Message;
                pValue = null;
                return false;
            }
        }

        /// <summary>
        /// 获取API入参
        /// </summary>
        /// <typeparam name="T">参数类型</typeparam>
        /// <param name="p">JObject参数</param>
        /// <param name="pName">参数名（不区分大小写）</param>
        /// <param name="pValue">传出参数</param>
        /// <param name="errMsg">传出错误信息</param>
        /// <returns>是否获取成功</returns>
        private bool GetAPIInParamaterValue<T>(JObject p, string pName, ref T pValue, out string errMsg)
        {
            // Unlike the overload above, the target type comes from the value passed in by ref, so
            // the caller has to preset it.
            errMsg = "";
            try
            {
                JToken pToken;
                p.TryGetValue(pName, StringComparison.OrdinalIgnoreCase, out pToken);

                if (pToken == null)
                {
                    errMsg = "缺少必要的参数 " + pName + "。";
                    pValue = default(T);
                    return false;
                }

                // For example, a preset of decimal 0 and a token "12" give 12m; the result is then
                // cast back to T.
                pValue = (T)Convert.ChangeType(pToken, pValue.GetType());
                return true;
            }
            catch (Exception ex)
            {
                errMsg = "参数 " + pName + " 传值不正确，类型应为 " + pValue.GetType().ToString() + ":" + ex.Message;
                pValue = default(T);
                return false;
            }
        }


        /// <summary>
        ///  获取数据集为Json数组ArrayList
        /// </summary>
        /// <param name="sql">查询SQL</param>
        /// <returns>每行一个HybridDictionary的数组</returns>
        private ArrayList GetSQLDataToJsonArrayList(string sql)
        {
            // Empty or whitespace SQL is rejected before any database call.
            if (String.IsNullOrWhiteSpace(sql)) throw new Exception("要执行的SQL语句为空，请检查！");

            DataSet ds = RunServerFunctionObject.DBFunction.DataSetCreate(CommandType.Text, sql);
            // Only the first table of the data set is read; any further result sets are ignored.
            DataTable dt = ds.Tables[0];

            ArrayList dataList = new ArrayList();
            foreach (DataRow dr in dt.Rows)
            {
                // One dictionary per row; column names are lowercased as keys, so two columns
                // differing only in case would make Add throw.
                HybridDictionary drHash = new HybridDictionary();
                // 数字类型修正（amt字段）
                foreach (DataColumn col in dt.Columns)
                {
                    // Decimal columns are returned as formatted strings, not numbers; other column
                    // types keep their raw value, including DBNull for null.
                    if (col.DataType == typeof(decimal))
                    {
                        // The text of the value decides the format: a decimal point after the
                        // first character means fractional output with two decimals, for example
                        // 12.3 becomes "12.30".
                        string aStr = dr[col].ToString();
                        //金额小数点n位
                        if (aStr.IndexOf('.') > 0)
                        {
                            decimal constDecimal = Convert.ToDecimal(dr[col]);
                            drHash.Add(col.ColumnName.ToLower(), constDecimal.ToString("F2"));
                        }//金额为整数
                        else
                        {
                            // A null decimal gives an empty string and is mapped to 0; whole
                            // values are written with at least one digit, so 7 becomes "7" and
                            // null becomes "0".
                            long constLong = Convert.ToInt64((dr[col].ToString() == "" ? "0" : dr[col]));
                            drHash.Add(col.ColumnName.ToLower(), constLong.ToString("D1"));
                        }
                    }
                    else drHash.Add(col.ColumnName.ToLower(), dr[col]);
                }
                // Rows keep the order the query returned them in, which is what keeps the
                // descending sort of the travel queries.
                dataList.Add(drHash);
            }
            return dataList;
        }
        #endregion




    }

}
