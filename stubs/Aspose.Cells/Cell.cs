// Stand-in for Aspose.Cells (paid): one cell.
namespace Aspose.Cells
{
    public class Cell
    {
        /// <summary>
        /// This stub stores nothing, unlike Aspose, which sets the cell's value.
        /// </summary>
        public void PutValue(string stringValue) { }
        public void SetStyle(Style style) { }
    }
}
