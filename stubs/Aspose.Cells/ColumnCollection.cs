// Stand-in for Aspose.Cells (paid): the columns of a worksheet.
namespace Aspose.Cells
{
    public class ColumnCollection
    {
        public Column this[int columnIndex] { get { return new Column(); } }
    }
}
