// Stand-in for Aspose.Cells (paid): text alignment.
namespace Aspose.Cells
{
    public enum TextAlignmentType
    {
        Center = 1,
        Left = 7,
        Right = 8
    }
}
