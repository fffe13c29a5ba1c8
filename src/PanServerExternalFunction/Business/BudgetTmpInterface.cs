/*
 * Declares a budget service contract with one method that takes system, user, document type, year,
 * business, subject and organization strings and returns a string.
 */
using VelnoNor.ExternalServiceInterface;

namespace PanServerExternalFunction.Business
{
    public interface BudgetTmpInterface : ServiceBaseInterface
    {
        string customCreateBudgetSelectDataProjSQL(string systemName, string userid, string doctype, string year,
                                                   string busid, string subject, string subjectl, string orgid,
                                                   string CurrentUserID);
    }
}
