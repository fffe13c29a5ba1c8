using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using AlveLix;
using Newtonsoft.Json.Linq;
using VelnoNor.Service;
using VelnoNor.WeChatWork;
using VelnoNor.WeChatWork.Controllers;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 企业微信/移动 Web API（011：api/Mobile/*、api/WeChatWorkAuth/*）；标 [MobileTests.MobileDbFact] 的需数据库(PANSCHEMA_DB)
    /// </summary>
    [Collection("HttpContext")]
    public class WeChatWorkTests
    {
        private static WeChatWorkAuthController Controller()
        {
            MobileTests.EnsureContext();
            RunServerFunctionClass run = new RunServerFunctionClass();
            run.UserSession = MobileTests.Admin();
            WeChatWorkAuthController controller = new WeChatWorkAuthController();
            controller.RunServerFunctionObject = run;
            return controller;
        }

        [Fact]
        public void MobileApiRefusesCallersWithoutToken()
        {
            MobileTests.EnsureContext();
            MobileTests.Request(null);
            R result = new MobileController().GetToDoListCount();
            Assert.Equal("E", result["Code"]);
            Assert.Equal("登录超时", result["Message"]);
        }

        [Fact]
        public void MobileApiAppVersionComesFromTheConfigFile()
        {
            MobileTests.EnsureContext();
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MobileApp", "Config");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "AppVersion.xml"), "<APP><Path>MobileApp/app.apk</Path><Version>2.3.4</Version></APP>");
            MobileTests.Request(null);
            R result = new MobileController().GetAppVersion();
            HybridDictionary version = (HybridDictionary)result["Result"];
            Assert.Equal("2.3.4", version["version"]);
            Assert.Equal("MobileApp/app.apk", version["path"]);
        }

        [MobileTests.MobileDbFact]
        public void ToDoListCountCountsDocumentsAddressedToMe()
        {
            WeChatWorkAuthController controller = Controller();
            try
            {
                MobileTests.Exec("insert into CP_CONFIG(ID,WORKFLOWCODE_XID,NODECODE_XID) values(990200001,990200011,990200021)");
                MobileTests.Exec("insert into AD_CHECKDOC(ID,WORKFLOW_XID,NEXTNODE_XID,DOCTYPE,DOCUMENTID,CREATEBYUSERNAME_XID) values(990200031,990200011,990200021,'移动测试单',1,100000001)");
                MobileTests.Exec("insert into AD_CHECKUSER(ID,CHECKDOCID_XID,TOUSER_XID) values(990200041,990200031,100000001)");
                Assert.True(Convert.ToDecimal(controller.GetToDoListCount()["num"]) >= 1);
            }
            finally
            {
                MobileTests.Exec("delete from AD_CHECKUSER where ID=990200041");
                MobileTests.Exec("delete from AD_CHECKDOC where ID=990200031");
                MobileTests.Exec("delete from CP_CONFIG where ID=990200001");
            }
        }

        [MobileTests.MobileDbFact]
        public void NoticeListSecondPageHoldsTheRest()
        {
            WeChatWorkAuthController controller = Controller();
            try
            {
                for (int i = 1; i <= 3; i++)
                {
                    MobileTests.Exec("insert into AD_NOTICE(ID,THEME,NOTICE) values(99020010" + i + ",'企业微信测试通知" + i + "','内容')");
                    MobileTests.Exec("insert into AD_NOTICEPUBLISH(ID,SHEETPOINTER_XID,TOALLUSER) values(99020011" + i + ",99020010" + i + ",'Y')");
                }
                R result = controller.GetMyNoticeList(JObject.Parse("{\"pageIndex\":2,\"pageSize\":2}"));
                List<HybridDictionary> list = (List<HybridDictionary>)result["list"];
                Assert.True((int)result["totalNum"] >= 3);
                Assert.NotEmpty(list);
                Assert.All(list, n => Assert.InRange(Convert.ToInt32(n["number"]), 3, 4));
            }
            finally
            {
                MobileTests.Exec("delete from AD_NOTICEPUBLISH where ID between 990200111 and 990200113");
                MobileTests.Exec("delete from AD_NOTICE where ID between 990200101 and 990200103");
            }
        }

        [MobileTests.MobileDbFact]
        public void BindUserH5BindsTheCurrentUser()
        {
            WeChatWorkAuthController controller = Controller();
            string weChatUserId = "wx-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            try
            {
                controller.bindUserH5(JObject.Parse("{\"weChatUserid\":\"" + weChatUserId + "\"}"));
                System.Data.DataTable related = (System.Data.DataTable)controller.getWorkWechatUserRelated()["list"];
                Assert.Contains(related.Select(), r => (string)r["weChatWorkUserId"] == weChatUserId && (string)r["userCode"] == "admin");
            }
            finally
            {
                MobileTests.Exec("delete from WeChatWork_UserRelated where weChatWorkUserId='" + weChatUserId + "'");
            }
        }
    }
}
