// Stand-in for Aspose.Cells (paid): a worksheet.
namespace Aspose.Cells
{
    public class Worksheet
    {
        private readonly Cells _cells = new Cells();

        public Cells Cells { get { return _cells; } }

        /// <summary>
        /// This stub resizes nothing, unlike Aspose, which fits column widths to their contents.
        /// </summary>
        public void AutoFitColumns() { }
    }
}
