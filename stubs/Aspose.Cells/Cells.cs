// Stand-in for Aspose.Cells (paid): the cells of a worksheet; layout calls change nothing.
namespace Aspose.Cells
{
    public class Cells
    {
        private readonly ColumnCollection _columns = new ColumnCollection();

        public Cell this[int row, int column] { get { return new Cell(); } }
        public ColumnCollection Columns { get { return _columns; } }

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns) { }
        public void SetColumnWidthPixel(int column, int pixels) { }
    }
}
