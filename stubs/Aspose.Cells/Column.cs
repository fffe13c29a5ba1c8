// Stand-in for Aspose.Cells (paid): one column.
namespace Aspose.Cells
{
    public class Column
    {
        /// <summary>
        /// This stub changes nothing, unlike Aspose, which applies the style to the column.
        /// </summary>
        public void ApplyStyle(Style style, StyleFlag flag) { }
    }
}
