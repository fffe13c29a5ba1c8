// Stand-in for Microsoft ReportViewer (Microsoft.Reporting.WinForms): a report parameter and its values.
using System.Collections.Generic;

namespace Microsoft.Reporting.WinForms
{
    public class ReportParameterInfo
    {
        public ReportParameterInfo(string name, IList<string> values)
        {
            Name = name;
            Values = values;
        }

        public string Name { get; private set; }
        public IList<string> Values { get; private set; }
    }
}
