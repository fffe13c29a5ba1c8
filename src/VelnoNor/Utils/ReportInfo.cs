/*
 * Caches the report description loaded from the report file and the menu tree file named in
 * PanEnvironment, loading it on first read.
 */
using SelvaNoReportDescription;
using System.IO;
using AlveLix;

namespace VelnoNor.Utils {
    public static class ReportInfo {
        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger(typeof(ReportInfo));
        private static ReportDescription _ReportDescription = null;

        public static ReportDescription ReportDescription {
            get {
                if (_ReportDescription == null) {
                    // A failed load leaves the cache null, so the next read tries again and logs
                    // again.
                    _ReportDescription = ReportDescription.Load(PanEnvironment.PanReportFile, PanEnvironment.PanReportMenuTreeFile);

                    if (_ReportDescription == null) {
                        LOG.Fatal(PanEnvironment.PanReportFile + "Load Error", new FileLoadException("File Load Error！", PanEnvironment.PanReportFile));
                    } else {
                        LOG.Fatal("Load ReportDescription.xml Success");
                    }
                }
                return _ReportDescription;
            }
            // Assigning null makes the next read reload from the files.
            set { _ReportDescription = value; }
        }
    }
}
