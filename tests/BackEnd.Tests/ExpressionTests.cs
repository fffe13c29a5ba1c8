/*
 * Tests the simple-expression engine and the report helper functions. The static constructor finds
 * the operator and function catalogue, then starts the program so that functions can be resolved
 * by class name. `Run` evaluates one expression in server mode against a fixed set of fields and
 * parameters. It returns the value, and hands back the success flag and the error text through out
 * parameters. The facts cover operator precedence, division by zero, LIKE matching, function
 * result typing, the design-time validator, the English-name parameter rewrite, Chinese capital
 * amounts and dates, and calendar date differences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PanSchemaSimpleExpression;
using PanSchemaReportRefrenceFunction;
using Xunit;

namespace BackEnd.Tests
{
    public class ExpressionTests
    {
        /// <summary>
        /// Runs once, before any test in the class. It must set `ExpressionFunctionXmlDirectory`
        /// before `TestApp.Start`, because the existing note below says the function catalogue
        /// loads once the program has registered its functions.
        /// </summary>
        static ExpressionTests()
        {
            // 运算符/函数目录随 014 提供
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binary folder, one parent at a time, until a folder holding
            // Web/PanExpressionOperatorXML.xml is found. If no ancestor holds it, dir ends as null
            // and the `Path.Combine` on the next line throws.
            while (dir != null && !File.Exists(Path.Combine(dir, "Web", "PanExpressionOperatorXML.xml")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            ValidateExpression.ExpressionFunctionXmlDirectory = Path.Combine(dir, "Web");
            // 函数对象(008 的 ExpressionRunFunction 等)按类名从程序的 Spring 上下文取得；函数目录在程序登记 008 的函数之后载入
            TestApp.Start();
        }

        /// <summary>
        /// Every call uses the same context. Fields are qualified by the collection name "Order":
        /// Amount 100 and Qty 3 as numbers, and Name "abc" as a string. The common parameters get 5
        /// as the value that 当前用户ID compares equal to in the first test. value and type start as
        /// null, and the engine fills them by ref.
        /// </summary>
        private static object Run(string expression, out bool ok, out string message)
        {
            FieldToValueCollection fields = new FieldToValueCollection("Order");
            fields.Add(new FieldToValue("Amount", PanExpressionValueType.NumberExpression, 100m));
            fields.Add(new FieldToValue("Qty", PanExpressionValueType.NumberExpression, 3m));
            fields.Add(new FieldToValue("Name", PanExpressionValueType.StringExpression, "abc"));
            ExpressionRunParameterCollection parameters = new ExpressionRunParameterCollection();
            parameters.InitializeCommonParametersByCnName("u1", 5, "张三", "FIN", 7, "财务", 9, "", "");
            object value = null;
            PanExpressionValueType type = PanExpressionValueType.NullExpression;
            message = "";
            // The bool result is the success flag. On failure the engine leaves its reason in
            // message, which the division-by-zero test checks is not empty.
            ok = new RunExpression().RunClientServerExpression(expression, parameters, fields, PanExpressionRunType.Server, ref value, ref type, ref message);
            return value;
        }

        [Fact]
        public void RunsArithmeticAndLogicOverFieldsAndParameters()
        {
            bool ok; string message;
            // 100 * 3 + 1 = 301 shows that the field values are read by qualified name and that
            // multiplication binds tighter than addition.
            Assert.Equal(301m, Run("Order.Amount * Order.Qty + 1", out ok, out message));
            Assert.True(ok);
            // 乘方先于乘除
            Assert.Equal(27m, Run("Order.Qty * Order.Qty ^ 2", out ok, out message));
            // Mixes a number comparison, a string equality on a field and a named session
            // parameter, all joined with AND.
            Assert.Equal(true, Run("Order.Amount > 50 AND Order.Name = 'abc' AND 当前用户ID = 5", out ok, out message));
        }

        [Fact]
        public void DivisionByZeroFailsWithMessage()
        {
            bool ok; string message;
            Run("Order.Amount / 0", out ok, out message);
            Assert.False(ok);
            Assert.NotEqual("", message);
        }

        [Fact]
        public void LikeMatchesTheWholeString()
        {
            bool ok; string message;
            // LIKE must match the whole value, not a substring. "abc" does not start with b, so
            // 'b%' fails. In 'a_c' the _ stands for exactly one character.
            Assert.Equal(false, Run("Order.Name LIKE 'b%'", out ok, out message));
            Assert.Equal(true, Run("Order.Name LIKE 'a_c'", out ok, out message));
        }

        [Fact]
        public void FunctionTypedByItsParameterCanBeUsedInArithmetic()
        {
            bool ok; string message;
            // IIF takes its result type from its value arguments, so the sum is numeric: the
            // condition is true, giving 1 + 1 = 2.
            Assert.Equal(2m, Run("IIF(Order.Amount > 50, 1, 2) + 1", out ok, out message));
        }

        [Fact]
        public void ValidatorRejectsMismatchedOperands()
        {
            ValidateExpression ve = new ValidateExpression();
            PanExpressionDataSet ds = SimpleExpressionStaticFunction.GetDataSet("Order",
                new Dictionary<string, PanExpressionValueType> { { "Amount", PanExpressionValueType.NumberExpression } });
            // A number compared with a string literal is rejected at validation time. The error
            // list carries the operand-type message.
            Assert.False(ve.ValidateExpressionByType("Order.Amount > 'x'", ds, PanExpressionValueType.BoolExpression, PanExpressionRunType.Server));
            Assert.Contains("前后参数类型错误", ve.GetErrors());
            // 角色ID 在设计时与运行时同为数字
            Assert.True(new ValidateExpression().ValidateExpressionByType("当前角色ID = 7", ds, PanExpressionValueType.BoolExpression, PanExpressionRunType.Server));
        }

        [Fact]
        public void EnglishParameterCheckAcceptsEnglishNamesAndReportsUsedFields()
        {
            Dictionary<string, Dictionary<string, PanExpressionValueType>> def = new Dictionary<string, Dictionary<string, PanExpressionValueType>>
            { { "Order", new Dictionary<string, PanExpressionValueType> { { "Amount", PanExpressionValueType.NumberExpression } } } };
            string psm, parameter;
            List<string> used = new List<string>();
            Assert.True(SimpleExpressionStaticFunction.CheckExpressionWithEnNameParameter(def, "CurrentUserID = 1 AND Order.Amount > 0",
                out psm, out parameter, ref used, PanExpressionValueType.BoolExpression, PanExpressionRunType.Server, true));
            Assert.Contains("this.GetParameterValue(\"CurrentUserID\")==1", psm);
            Assert.Contains("Order.Amount", used);
        }

        [Fact]
        public void ReportFunctionsWriteAmountsAndDatesInCapitals()
        {
            // 1005.3 reads as one thousand, a 零 for the empty hundreds and tens, five yuan and
            // three jiao. The two AlveLix calls below cover 零元整 for zero and a 负 prefix for
            // negatives.
            Assert.Equal("壹仟零伍元叁角", PanRDLExternalFunction.CNYToUpper(1005.3m));
            Assert.Equal("壹亿零壹万元零伍分", AlveLix.CNYProcess.ToCNYUpper(100010000.05m));
            Assert.Equal("零元整", AlveLix.CNYProcess.ConvertToCNYUpper(0m));
            Assert.Equal("负壹拾元整", AlveLix.CNYProcess.ConvertToCNYUpper(-10m));
            Assert.Equal("贰零贰肆年零壹月零贰拾日", PanRDLExternalFunction.DateToUpper(new DateTime(2024, 1, 20)));
        }

        [Fact]
        public void DateDifferencesCountTheCalendarAcrossMonthEnds()
        {
            bool ok; string message;
            // Counts calendar days, so going from the last day of one month to the first of the
            // next gives 1. The second line spans midnight at a year end, 23:00 to 01:00, giving 2
            // hours.
            Assert.Equal(1m, Convert.ToDecimal(Run("Date_Diff(To_Date('2026-02-28'), To_Date('2026-03-01'), '天')", out ok, out message)));
            Assert.Equal(2m, Convert.ToDecimal(Run("DateTime_Diff(To_Time('2025-12-31 23:00:00'), To_Time('2026-01-01 01:00:00'), '小时')", out ok, out message)));
        }
    }
}
