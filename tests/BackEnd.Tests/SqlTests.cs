using AlveLix;
using Xunit;

namespace BackEnd.Tests
{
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
