using Spring.Stereotype;
using Spring.Transaction.Interceptor;
using VelnoNor.DAO;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.ExternalFunctionMethod;
using VelnoNor.Utils;
using AlveLix;
using System.Web;
using VelnoNor.Framework;
using SelvaNoReportDescription;
using Microsoft.Reporting.WinForms;
using VelnoNor.DomainObject;


namespace VelnoNor.Server
{
    public class IMobileAppService
    {
        public IMobileAppService()
        {
        }
    }
}
