// Stand-in for Aspose.Cells (paid): which parts of a style to apply.
namespace Aspose.Cells
{
    public class StyleFlag
    {
        public bool All { get; set; }
    }
}
