// Stand-in for Microsoft ReportViewer (Microsoft.Reporting.WinForms): the viewer control holding a local report; it
// renders nothing.
using System;

namespace Microsoft.Reporting.WinForms
{
    public class ReportViewer : IDisposable
    {
        private LocalReport _localReport = new LocalReport();

        public LocalReport LocalReport { get { return _localReport; } }

        public void Reset() { _localReport = new LocalReport(); }
        public void RefreshReport() { }
        public void CancelRendering(int millisecondsTimeout) { }
        public void Dispose() { }
    }
}
