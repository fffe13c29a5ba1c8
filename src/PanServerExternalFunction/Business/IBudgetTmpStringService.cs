/*
 * Declares a service contract whose one method turns an organization id into a string.
 */
using VelnoNor.ExternalServiceInterface;

namespace PanServerExternalFunction.Business
{
    public interface IBudgetTmpGKStringInterface : ServiceBaseInterface
    {
        string customGKWhereStr(string orgid);
    }
}
