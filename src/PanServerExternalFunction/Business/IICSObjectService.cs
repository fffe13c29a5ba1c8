/*
 * Declares a service contract whose method takes SQL and an annual id and returns a second string
 * through a ref parameter.
 */
using VelnoNor.ExternalServiceInterface;

namespace PanServerExternalFunction.Business
{
    public interface ICSObjectInterface:ServiceBaseInterface
    {
        void ICSTopicSql(string sql, decimal annualID, ref string sqlCheckIsExist);
    }
}
