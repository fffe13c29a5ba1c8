// Stand-in for Aspose.Cells (paid): a cell style (alignment only).
namespace Aspose.Cells
{
    public class Style
    {
        public TextAlignmentType HorizontalAlignment { get; set; }
        public TextAlignmentType VerticalAlignment { get; set; }
    }
}
