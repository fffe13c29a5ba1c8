// Stand-in for Aspose.Cells (paid): a workbook with one worksheet; writing the file needs the product.
using System;
using System.IO;

namespace Aspose.Cells
{
    public class Workbook
    {
        private readonly Worksheet[] _worksheets = { new Worksheet() };

        public Worksheet[] Worksheets { get { return _worksheets; } }

        public Style CreateStyle() { return new Style(); }

        public MemoryStream SaveToStream()
        {
            throw new NotSupportedException("Aspose.Cells is not available here: the workbook cannot be written.");
        }
    }
}
