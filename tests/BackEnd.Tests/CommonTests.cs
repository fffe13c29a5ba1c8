/*
 * Runs shared helpers on fixed inputs and checks their exact outputs. One test parses a SQL
 * statement into tables, aliases and clauses. Others convert values between database strings,
 * runtime types and value types, and store a decimal list as a string and read it back. The last
 * two fill a plug-in from a string array of system parameters and look up procedures registered by
 * attribute. Only that final test starts TestApp before reading from PanSchemaProcedure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AlveLix;
using PanServerExternalFunction;
using Xunit;

namespace BackEnd.Tests
{
    public class CommonTests
    {
        [Fact]
        public void SqlIsSplitIntoTablesAndAliases()
        {
            // The aliases us and org must resolve to their tables, and getTable(1) is the second
            // table in the from list. Where holds the join condition and AfterWhere keeps the
            // order by.
            SqlHelper sql = new SqlHelper("select us.name from d_user us, d_organization org where us.orgname_xid = org.id order by us.name");
            Assert.Equal("d_user", sql.getTableOfAlias("us"));
            Assert.Equal("d_organization", sql.getTableOfAlias("org"));
            Assert.Equal("d_organization", sql.getTable(1));
            Assert.Contains("us.orgname_xid = org.id", sql.Where);
            Assert.Contains("order by us.name", sql.AfterWhere);
        }

        [Fact]
        public void ValuesConvertBetweenDatabaseStringsAndTypes()
        {
            // Booleans go to the database as Y, and the next line expects lowercase n to be read
            // back as false.
            Assert.Equal("Y", ProcessValueType.ToDBString(true, PanCommonValueType.Boolean));
            Assert.Equal(false, ProcessValueType.FromDBString("n", PanCommonValueType.Boolean));
            // A Time value is read from text in the form yyyy-MM-dd HH:mm:ss.
            Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), ProcessValueType.FromDBString("2026-01-02 03:04:05", PanCommonValueType.Time));
            Assert.Equal(PanCommonValueType.Time, ProcessValueType.ToPanCommonValueType("DateTime"));
            Assert.Equal(typeof(decimal), ProcessValueType.GetRuntimeType(PanCommonValueType.NumberExpression, false, false));
            // Assert.Throws demands exactly System.Exception, so an unknown type name such as blob
            // must raise that type and not a subclass of it.
            Assert.Throws<Exception>(() => ProcessValueType.ToPanCommonValueType("blob"));
            // 卡片字段类型的名称：ToString可能得到同值的其它写法
            Assert.Equal(PanCommonValueType.String, ProcessValueType.ToPanCommonValueType(SelvaNo.Base.PanCardFieldType.String.ToString()));
            // XidField is expected to map to Decimal.
            Assert.Equal(PanCommonValueType.Decimal, ProcessValueType.ToPanCommonValueType("XidField"));
        }

        [Fact]
        public void ValueListSurvivesStorageString()
        {
            // The list is stored as one string and read back untyped. The elements must come back
            // as decimals, since Assert.Equal compares each element with its own Equals, and 1.5m
            // would not equal a double or a string.
            string stored = ProcessValueType.ListToString(new List<decimal> { 1.5m, 2m }, PanCommonValueType.Decimal);
            IList list = ProcessValueType.StringToList(stored);
            Assert.Equal(new object[] { 1.5m, 2m }, list);
        }

        [Fact]
        public void PlugInReceivesSystemParameters()
        {
            SyviVo plugIn = new SyviVo();
            // Of the fifteen strings, admin at index 0 is expected as the user code, 7 at index 1
            // as the user id and 3 at index 4 as the role id. The nulls and empty strings must be
            // accepted without throwing.
            plugIn.InitializeSystemParameter(new string[] { "admin", "7", "管理员", "001", "3", "系统管理员", "D_USER", null, "", null, "Doc", "", null, null, "" }, null);
            Assert.Equal("admin", plugIn.CurrentUserCode);
            Assert.Equal(7m, plugIn.CurrentUserID);
            Assert.Equal(3m, plugIn.CurrentRoleID);
            // No element gives a record, so the record id is expected to default to -1 and
            // CurrentRow to stay null.
            Assert.Equal(-1m, plugIn.CurrentRecordID);
            Assert.Null(plugIn.CurrentRow);
        }

        [Fact]
        public void PlugInFunctionsAreRegisteredByAttribute()
        {
            TestApp.Start();
            // The procedure registered under 预算申请扣减2 must carry its service name, function name
            // and category. An unknown name gives null rather than an exception.
            ProcedureData procedure = PanSchemaProcedure.Get("预算申请扣减2");
            Assert.Equal("BudgetFunction2", procedure.ServiceName);
            Assert.Equal("BudgetApply", procedure.FunctionName);
            Assert.Equal("预算申请", procedure.Category);
            Assert.Null(PanSchemaProcedure.Get("不存在"));
        }
    }
}
