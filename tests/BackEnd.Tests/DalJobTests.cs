/*
 * Runs xUnit integration tests against a live database through the DomainDao and the services from
 * ServiceObjectFactory. The tests cover trigger rollback, transactions at an isolation level,
 * paged model queries, sequenced numbers, stored procedures, side parameters in boolean
 * expressions, data-permission filters, dialect date periods and the wrapping of data-access
 * errors. Every test calls TestApp.Start first and acts through the MobileTests.Admin() session.
 * Tests that write data tag it with high 9905xxxxx IDs or marker names and remove it in finally
 * blocks, so a failed assertion still leaves the tables as they were.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using AlveLix;
using PanSchema.DomainObject;
using PanServerExternalFunction;
using SelvaNo;
using SelvaNo.Base;
using Spring.Context.Support;
using Spring.Dao;
using Spring.Data.Common;
using VelnoNor;
using VelnoNor.DAL;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Service;
using VelnoNor.Utils;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// 数据访问层（009）的作业，经启动时登记的 DomainDao（切面代理）与服务：触发器事务、按模型分页查询、存储过程、边参数、数据权限、
    /// 方言日期区间、数据访问异常切面；需数据库
    /// </summary>
    public class DalJobTests
    {
        /// <summary>
        /// Resolved from the meta service on every access rather than cached in a field.
        /// </summary>
        private static IDomainDao Dao
        {
            get { return ServiceObjectFactory.GetMetaService().DomainDao; }
        }

        private static void Exec(string sql)
        {
            Dao.exec_sql(MobileTests.Admin(), sql);
        }

        private static object Scalar(string sql)
        {
            return Dao.selectScalar(MobileTests.Admin(), sql);
        }

        [Fact]
        public void RefusingAfterInsertTriggerRollsTheRecordBack()
        {
            TestApp.Start();
            // Captured before the attempt, so the test can prove the refused insert also left the
            // sequence counter unchanged.
            object next = Scalar("select CURRENTNEXT from ad_sequence where name='AD_CHANGECHECKER_WORKFLOW'");
            try
            {
                // 008 的调整审批人触发器：用户在流程中的节点已锁定时拒绝新增
                Exec("insert into AD_CHANGECHECKER_USER(ID,USERID,USERNAME) values(990500061,100000001,'管理员')");
                // Locks the user's node so the trigger's refusal condition holds for the insert
                // that follows.
                Exec("update AD_NODEUSER set ISLOCK='Y' where ID=180000031");
                Exception refused = Assert.ThrowsAny<Exception>(() => Dao.insert(MobileTests.Admin(),
                    new AD_CHANGECHECKER_WORKFLOW { SheetPointer_xID = 990500061m, WorkFlowID = 180000001m, WorkFlowName = "流程申请流程" }));
                Assert.Contains("添加流程:流程申请流程失败。", refused.Message);
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_CHANGECHECKER_WORKFLOW where SHEETPOINTER_XID=990500061")));
                // Both sides are compared as strings, because the scalar may come back as a
                // different numeric type.
                Assert.Equal(Convert.ToString(next), Convert.ToString(Scalar("select CURRENTNEXT from ad_sequence where name='AD_CHANGECHECKER_WORKFLOW'")));
            }
            finally
            {
                // Unlocks the node and removes the user row even when an assertion above failed.
                Exec("update AD_NODEUSER set ISLOCK=null where ID=180000031");
                Exec("delete from AD_CHANGECHECKER_USER where ID=990500061");
            }
        }

        [Fact]
        public void TransactionAtAnIsolationLevelCommitsItsWorkOrRollsItBack()
        {
            TestApp.Start();
            PanSession admin = MobileTests.Admin();
            try
            {
                // The delegate throws after its insert. exec_tx is expected to roll the insert
                // back and let the same InvalidOperationException escape unwrapped.
                Assert.Throws<InvalidOperationException>(() => Dao.exec_tx(admin, delegate(Spring.Transaction.ITransactionStatus status)
                {
                    Exec("insert into Rate_FlowApply(ID,BillCode) values (990500051,'DJ-X1')");
                    throw new InvalidOperationException("回滚");
                }, IsolationLevel.ReadUncommitted));
                // This delegate returns normally, so its insert is committed.
                Dao.exec_tx(admin, delegate(Spring.Transaction.ITransactionStatus status)
                {
                    return Dao.exec_sql(admin, "insert into Rate_FlowApply(ID,BillCode) values (990500052,'DJ-X2')");
                }, IsolationLevel.ReadUncommitted);
                // string_agg over both IDs returns only DJ-X2, which shows the first insert was
                // rolled back and the second kept.
                Assert.Equal("DJ-X2", Scalar("select string_agg(BillCode, ',') from Rate_FlowApply where ID between 990500051 and 990500052"));
            }
            finally
            {
                Exec("delete from Rate_FlowApply where ID between 990500051 and 990500052");
            }
        }

        [Fact]
        public void CardQueryBuiltFromTheModelIsReadByPageWithItsCounts()
        {
            TestApp.Start();
            try
            {
                // The like filter matches all four rows; the notin subquery then removes DJ-P4,
                // leaving three matches.
                Exec("insert into Rate_FlowApply(ID,BillCode,Cause) values (990500011,'DJ-P1','a'),(990500012,'DJ-P2','b'),(990500013,'DJ-P3','c'),(990500014,'DJ-P4','d')");
                ReadDTO read = ParameterHelper.GetReadParameter("Rate_FlowApply");
                read.Query = new List<QueryFieldData>
                {
                    new QueryFieldData { Name = "Rate_FlowApply.BillCode", Type = "String", Operator = "like", Value = "DJ-P%" },
                    new QueryFieldData { Name = "Rate_FlowApply.ID", Type = "Integer", Operator = "notin", Value = "select ID from Rate_FlowApply where BillCode='DJ-P4'" }
                };
                read.UserOrderBy.Add(new UserOrderByDTO { Field = "Rate_FlowApply.BillCode", Order = "asc" });
                DataTable page = null;
                string tree = "", thisStart = "", thisCount = "", totalCount = "";
                // Asks for 3 rows starting at row 2 of the ordered matches P1, P2 and P3. Only two
                // remain, so the reported counts are start "2", count "2" and total "3", and the
                // page holds DJ-P2 and DJ-P3, which shows the start is 1-based.
                ServiceObjectFactory.GetMetaService().ReadReturnTotalDataSet(MobileTests.Admin(), read, ref page, ref tree, 2, 3, ref thisStart, ref thisCount, ref totalCount);

                Assert.Equal(new[] { "2", "2", "3" }, new[] { thisStart, thisCount, totalCount });
                Assert.Equal(new object[] { "DJ-P2", "DJ-P3" }, new[] { page.Rows[0]["BillCode"], page.Rows[1]["BillCode"] });
            }
            finally
            {
                Exec("delete from Rate_FlowApply where ID between 990500011 and 990500014");
            }
        }

        [Fact]
        public void CardSavedWithASequencedFieldDrawsTheNextNumberOfItsPrefix()
        {
            TestApp.Start();
            try
            {
                // 发布的供应商卡片：编号字段按编号规则 PUR_GOVESUPPLIER_CODE 取号，每个前缀各自计数
                SequenceValueList numbers = new SequenceValueList();
                // With PreValue "DJ-", the two saves below draw DJ-1 and then DJ-2 from that
                // prefix's own counter.
                numbers.Add(new SequenceValue { FieldName = "Code", PreValue = "DJ-" });
                for (int i = 0; i < 2; i++)
                {
                    NameValueCollection values = new NameValueCollection();
                    values.Add("Name", "编号供应商DJ");
                    ServiceObjectFactory.GetMetaService().CreateSingle(MobileTests.Admin(), "Pur_GoveSupplier", values, numbers);
                }
                Assert.Equal("DJ-1,DJ-2", Scalar("select string_agg(Code, ',' order by Code) from Pur_GoveSupplier where Name='编号供应商DJ'"));

                // 编号列表中没有该编号字段：按传入的编号保存
                NameValueCollection typed = new NameValueCollection();
                typed.Add("Name", "编号供应商DJ2");
                typed.Add("Code", "DJ-X");
                // An empty numbering list leaves the typed Code value as it is.
                ServiceObjectFactory.GetMetaService().CreateSingle(MobileTests.Admin(), "Pur_GoveSupplier", typed, new SequenceValueList());
                Assert.Equal("DJ-X", Scalar("select Code from Pur_GoveSupplier where Name='编号供应商DJ2'"));
            }
            finally
            {
                Exec("delete from Pur_GoveSupplier where Name='编号供应商DJ2'");
                Exec("delete from Pur_GoveSupplier where Name='编号供应商DJ'");
                // Removes the sequence rows created for the prefix, so the next run starts
                // counting at 1 again.
                Exec("delete from ad_sequence where name like 'PUR_GOVESUPPLIER_CODE%'");
            }
        }

        [Fact]
        public void DataPurviewRowsAreDeletedAndUpdatedByTheirStoredProcedures()
        {
            TestApp.Start();
            try
            {
                // Seeds two permission rows for one role: a List row to update and a Segment row
                // to delete.
                Exec("insert into AD_DATAPURVIEW(ID,CARD,ROLEID_XID,FACTOR,FEATURE,TYPE,VALUE) values (990500021,'Rate_FlowApply',100000002,'事由','List','String','出差'),"
                    + "(990500022,'Rate_FlowApply',100000002,'金额','Segment','Integer','')");
                string attrs = " ROLEID_XID=\"100000002\" FEATURE=\"List\" TYPE=\"String\" CARD=\"Rate_FlowApply\" MINVALUE=\"\" MAXVALUE=\"\"";
                // Each Row carries a FLAG that picks the stored procedure to run: UPDATE rewrites
                // VALUE and DEL removes the row.
                ServiceObjectFactory.GetsysFuncService().SaveDataPurview(MobileTests.Admin(), "<Rows>"
                    + "<Row ID=\"990500021\" FLAG=\"UPDATE\" FACTOR=\"事由\" VALUE=\"培训\"" + attrs + " />"
                    + "<Row ID=\"990500022\" FLAG=\"DEL\" FACTOR=\"金额\" VALUE=\"\"" + attrs + " /></Rows>");

                Assert.Equal("培训", Scalar("select VALUE from AD_DATAPURVIEW where ID=990500021"));
                Assert.Equal(0m, Convert.ToDecimal(Scalar("select count(1) from AD_DATAPURVIEW where ID=990500022")));
            }
            finally
            {
                Exec("delete from AD_DATAPURVIEW where ID between 990500021 and 990500022");
            }
        }

        [Fact]
        public void FailedProcedureAnswersNAndNamedCursorsComeBackAsTables()
        {
            TestApp.Start();
            // Points the procedure at a temp table that does not exist. exec_sp is expected to
            // report the failure as a string starting "N&" that contains the error text, rather
            // than throwing.
            IDbParameters missing = ParamUtil.getDbParameters();
            missing.AddWithValue("TempTableName", "no_such_temp_table").DbType = DbType.String;
            string result = Dao.exec_sp(MobileTests.Admin(), "DeleteDataPurview", missing);
            Assert.StartsWith("N&", result);
            Assert.Contains("no_such_temp_table", result);

            try
            {
                // sysdate-1 makes 一 the older message, so the newest-first result lists 二 first.
                Exec("insert into APP_PUSHLOG(ID,PUSHUSERCODE_XID,PUSHTITLE,PUSHTIME) values (990500031,990500030,'一',sysdate-1),(990500032,990500030,'二',sysdate)");
                IDbParameters parameters = ParamUtil.getDbParameters();
                parameters.AddWithValue("userId", "990500030").DbType = DbType.String;
                parameters.AddWithValue("PageIndex", 1).DbType = DbType.Int32;
                parameters.AddWithValue("PageSize", 10).DbType = DbType.Int32;
                // The procedure's cursor is returned as a table named by the supplied list, here
                // "msgs".
                DataSet ds = Dao.selectPro(MobileTests.Admin(), "GetMobileMessageList", parameters, new[] { "msgs" });
                Assert.Equal(new object[] { "二", "一" }, new[] { ds.Tables[0].Rows[0]["msgTitle"], ds.Tables[0].Rows[1]["msgTitle"] });
            }
            finally
            {
                Exec("delete from APP_PUSHLOG where ID between 990500031 and 990500032");
            }
        }

        [Fact]
        public void SideParametersFromTheDocumentAndTheSessionFillTheCondition()
        {
            TestApp.Start();
            DataTable doc = new DataTable();
            doc.Columns.Add("Amount", typeof(decimal));
            doc.Rows.Add(2000m);
            // Field_Amount is read from the document's Amount column. paramete_currentusercode has
            // no FieldName, so its value comes from the session user, here admin.
            string parameters = "<Parameters><Parameter Name=\"Field_Amount\" FieldName=\"Amount\" Type=\"Decimal\" />"
                + "<Parameter Name=\"paramete_currentusercode\" FieldName=\"\" Type=\"String\" /></Parameters>";
            IMetaServiceStub meta = ServiceObjectFactory.GetMetaService();
            // 2000 > 1000 and the session user is admin, so the expression is true.
            Assert.True(meta.GetBoolExpressionValue(MobileTests.Admin(), doc, ":Field_Amount > 1000 and :paramete_currentusercode = 'admin'", parameters));
            Assert.False(meta.GetBoolExpressionValue(MobileTests.Admin(), doc, ":Field_Amount > 3000", parameters));
            // A parameter naming a column the document lacks is expected to fail with the
            // model-changed message instead of evaluating.
            Exception changed = Assert.ThrowsAny<Exception>(() => meta.GetBoolExpressionValue(MobileTests.Admin(), doc, "1=1",
                "<Parameters><Parameter Name=\"Field_Cause\" FieldName=\"Cause\" Type=\"String\" /></Parameters>"));
            Assert.Equal("模型已改动:不存在字段Cause", changed.Message);
        }

        [Fact]
        public void RoleDataPurviewBecomesAFilterAndARoleWithoutGrantIsRefused()
        {
            TestApp.Start();
            // Each factor ties a permission name to the IDs of a card and one of its fields, which
            // is how checkDataPurview finds the column.
            PanPurviewFactor cause = new PanPurviewFactor { Name = "事由" };
            cause._Cards = PanCardStructure.GetCardByName("Rate_FlowApply").ID;
            cause._CardField = PanCardStructure.GetCardFieldByName("Rate_FlowApply.Cause").ID;
            PanPurviewFactor amount = new PanPurviewFactor { Name = "金额" };
            amount._Cards = cause._Cards;
            amount._CardField = PanCardStructure.GetCardFieldByName("Rate_FlowApply.Amount").ID;
            try
            {
                Exec("insert into AD_DATAPURVIEW(ID,CARD,ROLEID_XID,FACTOR,FEATURE,TYPE,VALUE,MINVALUE,MAXVALUE) values "
                    + "(990500041,'Rate_FlowApply',100000002,'事由','List','String','出差',null,null),"
                    + "(990500042,'Rate_FlowApply',100000002,'金额','Segment','Integer',null,'10','1000')");
                // For role "user", the List row becomes an equality test and the Segment row
                // becomes "<= max and >= min". Each condition is wrapped in parentheses and
                // prefixed with "and".
                Assert.Equal(" and (a.Cause='出差') and (a.Amount<=1000 and a.Amount>=10) ",
                    DataPurviewHelper.checkDataPurview("user", "Rate_FlowApply", "a", new ArrayList { cause, amount }));
                // A role with no permission rows gets null rather than a filter string.
                Assert.Null(DataPurviewHelper.checkDataPurview("admin", "Rate_FlowApply", "a", new ArrayList { cause }));
                // With several roles, each role's condition is joined with "or". The role without
                // a grant adds "1=0", so only the user's condition can match.
                Assert.Equal(" and ((a.Cause='出差') or 1=0)", DataPurviewHelper.checkDataPurview(
                    new RoleList { new RoleClass { RoleCode = "user" }, new RoleClass { RoleCode = "admin" } }, "Rate_FlowApply", "a", new ArrayList { cause }));
                // 权限值中的单引号按字面比较
                Exec("update AD_DATAPURVIEW set VALUE='O''Neil' where ID=990500041");
                Assert.Equal(" and (a.Cause='O''Neil')", DataPurviewHelper.checkDataPurview("user", "Rate_FlowApply", "a", new ArrayList { cause }));
            }
            finally
            {
                Exec("delete from AD_DATAPURVIEW where ID between 990500041 and 990500042");
            }
        }

        [Fact]
        public void DocumentDatePeriodsCountBackFromToday()
        {
            TestApp.Start();
            IDbDialect dialect = ParamUtil.getDbDialect();
            DateTime today = DateTime.Today;
            // Each period expression is evaluated on the server; the Last3DaysLK case is expected
            // to land exactly three days before today.
            Assert.Equal(today, Convert.ToDateTime(Scalar("select " + dialect.GetDocDatePeriodSql(DatePeriodType.Today) + " from dual")));
            Assert.Equal(today.AddDays(-3), Convert.ToDateTime(Scalar("select " + dialect.GetDocDatePeriodSql(DatePeriodType.Last3DaysLK) + " from dual")));
        }

        [Fact]
        public void DataAccessErrorsThroughDomainDaoAreReportedByKind()
        {
            TestApp.Start();
            // Reusing an existing d_user ID violates the key. The error is expected to carry the
            // integrity prefix, with Spring's DataIntegrityViolationException as its inner
            // exception.
            Exception duplicate = Assert.ThrowsAny<Exception>(() => Exec("insert into d_user(id,code) values(100000001,'dup')"));
            Assert.StartsWith("数据完整性约束:", duplicate.Message);
            Assert.IsType<DataIntegrityViolationException>(duplicate.InnerException);
            // An unknown column falls into the general data-operation category instead.
            Exception other = Assert.ThrowsAny<Exception>(() => Scalar("select no_such_column from d_user"));
            Assert.StartsWith("数据操作错误:", other.Message);
        }
    }
}
