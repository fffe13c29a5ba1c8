/*
 * Declares report upload and two ways to get report data: by report name with name-value
 * parameters, or from one JSON object.
 */
namespace VelnoNor.Service
{
  using AlveLix;
  using System.Collections.Specialized;
  using Newtonsoft.Json.Linq;
  using System.Data;
  public interface IReportServiceStub
  {
    void UploadReports();

    DataSet GetRdlReportDataSet(PanSession panSession, string reportName, NameValueCollection paramValue);

    DataSet GetRdlReportDataSet(PanSession panSession, JObject Parameters);
  }
}
