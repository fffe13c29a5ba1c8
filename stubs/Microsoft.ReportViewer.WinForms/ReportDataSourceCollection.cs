// Stand-in for Microsoft ReportViewer (Microsoft.Reporting.WinForms): the data sources of a report.
using System.Collections.ObjectModel;

namespace Microsoft.Reporting.WinForms
{
    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }
}
