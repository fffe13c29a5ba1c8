/*
 * Base for the Web API controllers: it lazily builds the per-user server-function entry from the
 * current HTTP context, exposes its database and system functions, and offers helpers that decrypt
 * posted parameters, turn data tables into lists of column-to-value dictionaries, and read typed
 * JSON parameters while collecting missing-parameter messages. Any member that touches DBFunction
 * or SystemFunction goes through the same login check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json.Linq;
using PanServerExternalFunction;
using SelvaNo.Base;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.FileManipuLation;
using VelnoNor.Service;

namespace VelnoNor
{
    /// <summary>
    /// 所有 Web API 控制器的基类：按请求头 token 建立当前用户的服务器函数入口，解密参数，转换数据表
    /// </summary>
    public class BaseApiController : ApiController
    {
        public const string JSONResultKeyName_success = "success";
        public const string JSONResultKeyName_message = "message";
        public const string JSONResultKeyName_data = "data";

        /// <summary>
        /// Cached for the life of this controller instance, so the login check runs once per
        /// instance.
        /// </summary>
        private InterfaceRunServerFunction _runServerFunctionObject;

        /// <summary>
        /// 当前用户的服务器函数入口；未登录时抛出“登录超时”，[AllowAnonymous] 的方法使用匿名会话
        /// </summary>
        public InterfaceRunServerFunction RunServerFunctionObject
        {
            get
            {
                if (_runServerFunctionObject == null)
                {
                    RunServerFunctionClass rf = new RunServerFunctionClass(HttpContext.Current);
                    if (!rf.CheckOnLine())
                    {
                        // A request counts as anonymous if HttpContext.Items holds an anon entry
                        // or the action carries [AllowAnonymous].
                        bool anon = (HttpContext.Current != null && HttpContext.Current.Items["anon"] != null)
                            || (ActionContext != null && ActionContext.ActionDescriptor != null && ActionContext.ActionDescriptor.GetCustomAttributes<AllowAnonymousAttribute>().Any());
                        if (!anon)
                        {
                            throw new Exception("登录超时");
                        }
                        // The anonymous session is created on the same object, which is then
                        // cached like a logged-in one.
                        rf.CreateAnonymousSession();
                    }
                    _runServerFunctionObject = rf;
                }
                return _runServerFunctionObject;
            }
            // Assigning a value bypasses the login check entirely.
            set { _runServerFunctionObject = value; }
        }

        /// <summary>
        /// 当前控制器（供数据交换等处理类取请求和服务器函数入口）
        /// </summary>
        protected BaseApiController CurrentComponent
        {
            get { return this; }
        }

        protected DBOperationInterface DBFunction
        {
            // Reading this triggers the lazy getter, so it can throw the login-timeout exception.
            get { return RunServerFunctionObject.DBFunction; }
        }

        protected SystemFunctionInterface SystemFunction
        {
            get { return RunServerFunctionObject.SystemFunction; }
        }

        /// <summary>
        /// 解密前台提交的参数（见 DecryptoParamAttribute）
        /// </summary>
        /// <param name="throwOnError">解密失败时是否抛出异常（否则原样返回）</param>
        protected JObject DecryptoParam(JObject p, bool throwOnError = true)
        {
            return DecryptoParamAttribute.Decrypto(p, throwOnError);
        }

        /// <summary>
        /// 数据表转为前台的行列表（每行为 列名-值）
        /// </summary>
        protected object DataTableToClient(DataTable dt)
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            // A null table yields an empty list, never null.
            if (dt == null)
            {
                return rows;
            }
            foreach (DataRow dr in dt.Rows)
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                foreach (DataColumn dc in dt.Columns)
                {
                    // DBNull becomes a plain null in the row dictionary.
                    row[dc.ColumnName] = dr.IsNull(dc) ? null : dr[dc];
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// 卡片数据转为前台的行列表；decrypt 为 true 时解密卡片中加密存储的字段
        /// </summary>
        protected IList DataTableToClientRowList(DataTable dt, PanCard card, bool decrypt)
        {
            // The cast holds because DataTableToClient always returns this list type, even for a
            // null table.
            List<Dictionary<string, object>> rows = (List<Dictionary<string, object>>)DataTableToClient(dt);
            if (decrypt && card != null)
            {
                foreach (PanCardField field in card.CardFields.Where(f => f.DoesEncrypt))
                {
                    foreach (Dictionary<string, object> row in rows)
                    {
                        // Columns absent from the table and null values are skipped; other values
                        // are decrypted from their string form.
                        if (row.ContainsKey(field.Name) && row[field.Name] != null)
                        {
                            row[field.Name] = StringDesEncryptDecrypt.DesDecrypt(row[field.Name].ToString());
                        }
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// 读取参数值；必填参数缺少时把提示加入 errors
        /// </summary>
        protected T GetParamValue<T>(JObject p, string name, ref List<string> errors, bool required)
        {
            // A null p or a JSON null value counts the same as a missing key.
            JToken token = p == null ? null : p[name];
            if (token == null || token.Type == JTokenType.Null)
            {
                if (required)
                {
                    errors.Add("缺少参数" + name);
                }
                // Example: for {"n":null} with name "n" and required true, errors gets "缺少参数n" and
                // an int result is 0; errors must not be null in this case.
                return default(T);
            }
            return token.ToObject<T>();
        }
    }
}
