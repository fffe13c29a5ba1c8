/*
 * Declares IMobileAppService as a plain class with only an empty constructor; it has no Spring
 * service attribute and implements no interface.
 */
using Spring.Stereotype;
using VelnoNor.ExternalServiceInterface;
using VelnoNor.Utils;
using AlveLix;
using System.Web;
using VelnoNor.Framework;
using SelvaNoReportDescription;
using Microsoft.Reporting.WinForms;
using PanSchema.DomainObject;


namespace VelnoNor.Server
{
    public class IMobileAppService
    {
        public IMobileAppService()
        {
        }
    }
}
