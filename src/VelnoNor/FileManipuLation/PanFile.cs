/*
 * Answers a GET that looks up basic-archive records by card name and code. It reads the query
 * string without regard to case, checks both parameters and that the card exists, runs the query
 * through the controller's RunServerFunctionObject, and turns each row into a dictionary from
 * column name to value wrapped in R.Success.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Http;
using AlveLix;

namespace VelnoNor.FileManipuLation
{
    /// <summary>
    /// 数据交换：按基础档案编码取档案。GET 参数 cardName（档案卡片名，如 D_Organization）、code（档案编码），
    /// 返回该档案的卡片数据（R 结构，Result 为行列表）
    /// </summary>
    public class PanFile
    {
        private readonly BaseApiController component;

        public PanFile(BaseApiController component)
        {
            this.component = component;
        }

        public HttpResponseMessage GetHttpResultGet()
        {
            // Keys match regardless of case, so cardname= also works. When a key is repeated, the
            // first value wins.
            Dictionary<string, string> query = component.Request.GetQueryNameValuePairs()
                .GroupBy(q => q.Key, System.StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Value, System.StringComparer.OrdinalIgnoreCase);
            string cardName, code;
            if (!query.TryGetValue("cardName", out cardName) || !query.TryGetValue("code", out code)
                || string.IsNullOrWhiteSpace(cardName) || string.IsNullOrWhiteSpace(code))
            {
                // A missing or blank parameter gets a 400 response before any lookup.
                return component.Request.CreateResponse(HttpStatusCode.BadRequest, R.Error("缺少参数cardName或code"));
            }
            if (SelvaNo.PanCardStructure.GetCardByName(cardName) == null)
            {
                return component.Request.CreateResponse(HttpStatusCode.BadRequest, R.Error("档案" + cardName + "不存在"));
            }
            // The filter is written as Card.Code='value' with quotes doubled, so a code A'1
            // becomes 'A''1'.
            DataTable dt = component.RunServerFunctionObject.DBFunction.GetCardData(cardName, cardName + ".Code='" + code.Replace("'", "''") + "'");
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (DataRow dr in dt.Rows)
            {
                // Database nulls become null values. No matching rows gives an empty list with a
                // 200 response.
                rows.Add(dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => dr.IsNull(c) ? null : dr[c]));
            }
            return component.Request.CreateResponse(HttpStatusCode.OK, R.Success(rows));
        }
    }
}
