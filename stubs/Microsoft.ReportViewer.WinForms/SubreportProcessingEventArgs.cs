// Stand-in for Microsoft ReportViewer (Microsoft.Reporting.WinForms): raised for a subreport that needs its data.
using System;

namespace Microsoft.Reporting.WinForms
{
    public delegate void SubreportProcessingEventHandler(object sender, SubreportProcessingEventArgs e);

    /// <summary>
    /// Unlike ReportViewer's class, this stub lacks the DataSourceNames list.
    /// </summary>
    public class SubreportProcessingEventArgs : EventArgs
    {
        private readonly ReportDataSourceCollection _dataSources = new ReportDataSourceCollection();

        public SubreportProcessingEventArgs(string reportPath, ReportParameterInfoCollection parameters)
        {
            ReportPath = reportPath;
            Parameters = parameters;
        }

        public string ReportPath { get; private set; }
        public ReportParameterInfoCollection Parameters { get; private set; }
        public ReportDataSourceCollection DataSources { get { return _dataSources; } }
    }
}
