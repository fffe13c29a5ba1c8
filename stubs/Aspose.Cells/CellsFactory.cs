// Stand-in for Aspose.Cells (paid): makes styles.
namespace Aspose.Cells
{
    public class CellsFactory
    {
        public Style CreateStyle() { return new Style(); }
    }
}
