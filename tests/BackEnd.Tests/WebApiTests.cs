using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Http;
using System.Web.Http.Controllers;
using AlveLix;
using Newtonsoft.Json.Linq;
using VelnoNor;
using VelnoNor.Config;
using VelnoNor.Controllers;
using VelnoNor.Models.ZSReport;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Web API 2 后端（010）：启动配置、参数解密、登录设置、报表表头合并单元格
    /// </summary>
    public class WebApiTests
    {
        /// <summary>前台加密参数用的密钥对（私钥在测试配置 appSettings RSAPrivateKey 中）</summary>
        private static readonly RSACryptoServiceProvider Rsa = new RSACryptoServiceProvider();

        static WebApiTests()
        {
            Rsa.FromXmlString(ConfigurationManager.AppSettings["RSAPrivateKey"]);
        }

        [Fact]
        public void RegisterMapsActionRouteAndAddsTheFolderFilters()
        {
            HttpConfiguration config = new HttpConfiguration();
            WebApiConfig.Register(config);
            config.EnsureInitialized();

            Assert.Contains(config.Routes, r => r.RouteTemplate == "api/{controller}/{action}");
            List<Type> filters = config.Filters.Select(f => f.Instance.GetType()).ToList();
            Assert.Contains(typeof(WebApiExceptionFilterAttribute), filters);
            Assert.Contains(typeof(WebApiAuthorizationFilterAttribute), filters);
            Assert.Contains(typeof(ActionExecutFilter), filters);
        }

        [Fact]
        public void DecryptoParamRestoresTheRsaEncryptedParameters()
        {
            // 前台：参数 JSON 按 117 字节分段用公钥加密，密文拼接后 base64，以 {"data":密文} 提交
            string json = "{\"reportID\":12,\"condition\":\"" + new string('x', 200) + "\",\"name\":\"报表\"}";
            byte[] plain = Encoding.UTF8.GetBytes(json);
            MemoryStream cipher = new MemoryStream();
            for (int i = 0; i < plain.Length; i += 117)
            {
                byte[] block = Rsa.Encrypt(plain.Skip(i).Take(117).ToArray(), false);
                cipher.Write(block, 0, block.Length);
            }
            HttpActionContext context = new HttpActionContext();
            context.ActionArguments["p"] = new JObject(new JProperty("data", Convert.ToBase64String(cipher.ToArray())));

            new DecryptoParamAttribute().OnActionExecuting(context);

            JObject p = (JObject)context.ActionArguments["p"];
            Assert.Equal(12, (int)p["reportID"]);
            Assert.Equal("报表", (string)p["name"]);
            Assert.Equal(200, ((string)p["condition"]).Length);

            // 不能解密的参数：过滤器报错，控制器内 DecryptoParam(p, false) 原样返回；未加密的参数原样通过
            JObject bad = new JObject(new JProperty("data", Convert.ToBase64String(new byte[128])));
            context.ActionArguments["p"] = bad;
            Exception ex = Assert.Throws<Exception>(() => new DecryptoParamAttribute().OnActionExecuting(context));
            Assert.Equal("参数解密失败", ex.Message);
            Assert.Same(bad, DecryptoParamAttribute.Decrypto(bad, false));
            JObject open = new JObject(new JProperty("reportID", 3));
            Assert.Same(open, DecryptoParamAttribute.Decrypto(open, true));
        }

        [Fact]
        public void DefaultSettingAnswersTheLoginPageSettings()
        {
            R r = new LoginController().getDefaultSetting();

            Assert.Equal("S", r["Code"]);
            System.Collections.Hashtable ht = (System.Collections.Hashtable)r["Result"];
            Assert.Equal(false, ht["nengzhuce"]);
            Assert.Equal(true, ht["bEncrypt"]);
            Assert.Equal("http://127.0.0.1:8080/", ht["serviceBaseUrl"]);
        }

        [Fact]
        public void ReportHeaderCellsSpanTheirLeafColumns()
        {
            List<ZSReportHeadColumn> heads = new List<ZSReportHeadColumn>
            {
                new ZSReportHeadColumn { ID = "1", ParentID = "0", SortOrder = 1, HeadName = "金额", ReportColumnName = "" },
                new ZSReportHeadColumn { ID = "2", ParentID = "0", SortOrder = 2, HeadName = "备注", ReportColumnName = "memo" },
                new ZSReportHeadColumn { ID = "4", ParentID = "1", SortOrder = 2, HeadName = "支付", ReportColumnName = "pay" },
                new ZSReportHeadColumn { ID = "3", ParentID = "1", SortOrder = 1, HeadName = "申请", ReportColumnName = "apply" },
            };

            List<string> leafHeads;
            int maxLevel;
            List<ZSReportHeadCellInfo> cells = VelnoNor.Service.ZSReport.CalcZSReportHeadCellInfo(heads, out leafHeads, out maxLevel);

            Assert.Equal(new[] { "apply", "pay", "memo" }, leafHeads);
            Assert.Equal(2, maxLevel);
            ZSReportHeadCellInfo amount = cells.Single(c => c.ID == "1");
            Assert.Equal(new[] { 0, 0, 1, 2 }, new[] { amount.RowIdx, amount.ColIdx, amount.RowSpan, amount.ColSpan });
            ZSReportHeadCellInfo memo = cells.Single(c => c.ID == "2");
            Assert.Equal(new[] { 0, 2, 2, 1 }, new[] { memo.RowIdx, memo.ColIdx, memo.RowSpan, memo.ColSpan });
            ZSReportHeadCellInfo pay = cells.Single(c => c.ID == "4");
            Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { pay.RowIdx, pay.ColIdx, pay.RowSpan, pay.ColSpan });
            Assert.Equal("pay", pay.HeadInfo.HeadText);
        }
    }
}
