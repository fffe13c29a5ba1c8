// Stand-in for Microsoft ReportViewer (Microsoft.Reporting.WinForms): a parameter value handed to a report.
namespace Microsoft.Reporting.WinForms
{
    public class ReportParameter
    {
        public ReportParameter(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }
}
