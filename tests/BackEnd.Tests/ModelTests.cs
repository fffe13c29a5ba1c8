/*
 * Tests model and statistics features against a real database. A card window is deployed from XML
 * stored in AD_CardWindow, and a card model reports its field types. Amount-control detection for
 * a document type is checked, along with yearly asset statistics and removal of a window right
 * from a role and its descendants. Each test sets up an admin request through MobileTests.Request
 * and seeds rows through MobileTests.Exec, cleaning up in finally. Scalar then reads results back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;
using SelvaNo;
using SelvaNo.Base;
using VelnoNor.Controllers;
using VelnoNor.Service;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 从数据库部署模型（ModelController → ModelService）；Oracle 的文本与数字比较（预算统计）
    /// </summary>
    [Collection("HttpContext")]
    public class ModelTests
    {
        private static object Scalar(string sql)
        {
            // Runs the query with the current HttpContext, so Request must come first. It returns
            // the first column of the first row and throws if the query returns no rows.
            return new RunServerFunctionClass(System.Web.HttpContext.Current).DBFunction.DataSetCreate(CommandType.Text, sql).Tables[0].Rows[0][0];
        }

        [Fact]
        public void CardWindowDeployedFromTheDatabaseIsFoundByNameAndRedeployReplacesIt()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            // {0} is filled with the ShowName. The window has one display unit bound to card field
            // F_D_USER_NAME.
            string xml = "<PanCardWindows><PanCardWindow ID=\"CW_T_DB\" BelongTo=\"CardWindow\" Name=\"测试库窗口\" ShowName=\"{0}\" Card=\"C_D_USER\">"
                + "<DispUnits><ID>DU_T_DB</ID></DispUnits></PanCardWindow>"
                + "<PanDispUnit ID=\"DU_T_DB\" BelongTo=\"CardWindow\" ParentID=\"CW_T_DB\" Name=\"姓名\" CardField=\"F_D_USER_NAME\" /></PanCardWindows>";
            try
            {
                // The XML uses only double quotes, so it fits inside the single-quoted SQL
                // literal.
                MobileTests.Exec("insert into AD_CardWindow (ID, Name, Description, ModelXml) values (990600001, '测试库窗口', '', '" + string.Format(xml, "用户一") + "')");
                // "S" in the Code entry marks a successful deployment.
                Assert.Equal("S", new ModelController().deployCardWindowFormDB(JObject.FromObject(new { CardWindowName = "测试库窗口" }))["Code"]);
                PanCardWindow window = PanCardWindowStructure.GetCardWindowByName("测试库窗口");
                Assert.Equal("用户一", window.ShowName);
                // The single display unit's CardField resolves to the field named "Name".
                Assert.Equal("Name", window.DispUnits.Single().CardField.Name);

                // A second deployment with a new ShowName must replace the window: the lookup
                // shows the new name, and Single proves no duplicate was added.
                MobileTests.Exec("update AD_CardWindow set ModelXml='" + string.Format(xml, "用户二") + "' where ID=990600001");
                new ModelController().deployCardWindowFormDB(JObject.FromObject(new { CardWindowName = "测试库窗口" }));
                Assert.Equal("用户二", PanCardWindowStructure.GetCardWindowByName("测试库窗口").ShowName);
                Assert.Single(PanCardWindowStructure.GetAllCardWindow(), w => w.Name == "测试库窗口");
            }
            finally
            {
                MobileTests.Exec("delete from AD_CardWindow where ID=990600001");
            }
        }

        [Fact]
        public void CardModelGivesTheFieldTypesByTheirFirstDeclaredNames()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            // 发布的卡片"流程申请"：编号、单据编号、金额（字段类型同值的其它写法不外送）
            HybridDictionary model = new ModelController().GetCardModel(JObject.FromObject(new { CardName = "Rate_FlowApply", UseEnName = true }));
            List<HybridDictionary> fields = (List<HybridDictionary>)model["Fields"];
            // Each name must occur exactly once among the fields, mapping in order to LongInteger,
            // String and Double.
            Assert.Equal(new[] { "LongInteger", "String", "Double" }, new[] { "ID", "BillCode", "Amount" }.Select(n => (string)fields.Single(f => (string)f["Name"] == n)["Type"]));
        }

        [Fact]
        public void DocumentTypeWithOneAmountRuleHasAmountControl()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            try
            {
                // A menu entry whose doctype is the test name, and one amount validation row
                // pointing at it. One rule is enough for "Y".
                MobileTests.Exec("insert into ad_menutree(id,name,doctype) values (990700101,'总额控制测试','总额控制测试')");
                MobileTests.Exec("insert into ad_amountvalidation(id,doctype_xid) values (990700102,990700101)");
                Assert.Equal("Y", new ModelController().ValidationDoctype(JObject.FromObject(new { doctype = "总额控制测试" })));
            }
            finally
            {
                MobileTests.Exec("delete from ad_amountvalidation where id=990700102");
                MobileTests.Exec("delete from ad_menutree where id=990700101");
            }
        }

        [Fact]
        public void AssetStatisticsCountOnlyTheFinishedDocumentsOfTheCurrentYear()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            // The four-digit current year, matched against AnnualName in the statistics table.
            string year = DateTime.Now.Year.ToString("D4");
            try
            {
                MobileTests.Exec("insert into d_parameter(id,parametercode,parametername) values (990700001,'R_Annual','年度')");
                // The year is registered as a valid annual value so the statistics cover it.
                MobileTests.Exec("insert into d_parameter_line(id,sheetpointer_xid,valuecode,valuename,isinvalid) values (990700011,990700001,'" + year + "','" + year + "','N')");
                // A node of type End, which both documents below point to as their next node, so
                // both count as finished.
                MobileTests.Exec("insert into ad_node(id,nodecode,nodename,nodetype) values (990700021,'E','结束','End')");
                // One receipt dated now and one from an earlier year, both for company 100000001.
                MobileTests.Exec("insert into rate_assetputin(id,comcode_xid,createdate) values (990700031,100000001,localtimestamp(0)),(990700032,100000001,to_date('2020-05-01','yyyy-mm-dd'))");
                // Current year: 2 items for 500. Earlier year: 7 items for 900. Only the current
                // year may count, giving AddedNumber 2 and AddedAmount 500.
                MobileTests.Exec("insert into rate_assetputinl(id,sheetpointer_xid,num,amount) values (990700041,990700031,2,500),(990700042,990700032,7,900)");
                MobileTests.Exec("insert into ad_checkdoc(id,doctablename,documentid,nextnode_xid) values (990700051,'RATE_ASSETPUTIN',990700031,990700021),(990700052,'RATE_ASSETPUTIN',990700032,990700021)");
                // 未登记部门的资产不计入任何单位
                MobileTests.Exec("insert into rate_assetinfo(id,assetvalue,accumulateddepreciation) values (990700061,300,0)");

                HybridDictionary result = new BDAController().updBDAStatsDataAsset();
                // On failure the error text becomes the assertion message.
                Assert.True((bool)result["success"], (string)result["error"]);
                Assert.Equal(2m, Scalar("select AddedNumber from ZS_BDA_Asset where Com_xID=100000001 and AnnualName='" + year + "'"));
                Assert.Equal(500m, Scalar("select AddedAmount from ZS_BDA_Asset where Com_xID=100000001 and AnnualName='" + year + "'"));
            }
            finally
            {
                // Statistics rows for the year are removed first, then the seeded rows child
                // before parent.
                MobileTests.Exec("delete from ZS_BDA_Asset where AnnualName='" + year + "'");
                MobileTests.Exec("delete from rate_assetinfo where id=990700061");
                MobileTests.Exec("delete from ad_checkdoc where id in (990700051,990700052)");
                MobileTests.Exec("delete from rate_assetputinl where id in (990700041,990700042)");
                MobileTests.Exec("delete from rate_assetputin where id in (990700031,990700032)");
                MobileTests.Exec("delete from ad_node where id=990700021");
                MobileTests.Exec("delete from d_parameter_line where id=990700011");
                MobileTests.Exec("delete from d_parameter where id=990700001");
            }
        }

        [Fact]
        public void WindowRightTakenFromARoleIsTakenFromItsChildRolesToo()
        {
            TestApp.Start();
            MobileTests.Request(MobileTests.Admin());
            try
            {
                // A child role under role 100000002 and a grandchild under that child.
                MobileTests.Exec("insert into RolesTree(RoleID,RoleCode,RoleName,FatherID_xID) values (990800001,'t1','子角色',100000002),(990800002,'t2','孙角色',990800001)");
                // Four rights: 990800011 for the parent role and 990800012 for the grandchild on
                // the test window, 990800013 for the grandchild on another window, and 990800014
                // for role 100000001 on the test window.
                MobileTests.Exec("insert into AD_OperationPurview(ID,RoleID_xID,\"window\") values (990800011,100000002,'测试窗口'),(990800012,990800002,'测试窗口'),(990800013,990800002,'其他窗口'),(990800014,100000001,'测试窗口')");

                // Saving ADD="N" for row 990800011 takes the test window from role 100000002 and
                // its descendants. Only the grandchild's other window (990800013) and the
                // unrelated role's row (990800014) remain.
                ServiceObjectFactory.GetsysFuncService().SaveOperationPurview(MobileTests.Admin(), "<Rows><Row ID=\"990800011\" ADD=\"N\" ROLEID=\"100000002\" WINDOW=\"测试窗口\" /></Rows>");
                Assert.Equal("990800013,990800014", Scalar("select string_agg(ID::text, ',' order by ID) from AD_OperationPurview where ID between 990800011 and 990800014"));
            }
            finally
            {
                MobileTests.Exec("delete from AD_OperationPurview where ID between 990800011 and 990800014");
                MobileTests.Exec("delete from RolesTree where RoleID in (990800001,990800002)");
            }
        }
    }
}
