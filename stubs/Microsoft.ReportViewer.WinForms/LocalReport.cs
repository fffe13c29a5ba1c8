// Stand-in for Microsoft ReportViewer (Microsoft.Reporting.WinForms): a report definition (.rdlc) with its parameters and
// data sources; processing it is a plain stand-in that renders nothing and raises no subreport events.
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class LocalReport
    {
        private readonly ReportDataSourceCollection _dataSources = new ReportDataSourceCollection();

        public string ReportPath { get; set; }
        public ReportDataSourceCollection DataSources { get { return _dataSources; } }
        public event SubreportProcessingEventHandler SubreportProcessing;

        public void SetParameters(IEnumerable<ReportParameter> parameters) { }
        public void Refresh() { }
    }
}
