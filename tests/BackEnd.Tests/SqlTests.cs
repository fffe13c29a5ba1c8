/*
 * Checks that SqlHelper.getSafeParam doubles single quotes in a plain value, turning O'Brien into
 * O''Brien, and returns null for a value that carries a quoted subquery and comment.
 */
using AlveLix;
using Xunit;

// 元数据注册表、PanEnvironment与Spring上下文是静态的：测试依次运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// 测试数据库：PANSCHEMA_DB（Npgsql连接串），默认为 db/load.sh 建立的本机数据库
    /// </summary>
    public class SqlTests
    {
        [Fact]
        public void SafeParamDoublesQuotesAndRefusesStatements()
        {
            Assert.Equal("O''Brien", SqlHelper.getSafeParam("O'Brien"));
            Assert.Null(SqlHelper.getSafeParam("1' or id in (select id from d_user)--"));
        }
    }
}
