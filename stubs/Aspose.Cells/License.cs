// Stand-in for Aspose.Cells (paid): the licence. No licence file is shipped and the stand-in can check none, so
// SetLicense refuses, as Aspose does when it finds no valid licence.
using System;
using System.IO;

namespace Aspose.Cells
{
    public class License
    {
        public void SetLicense(string licenseName)
        {
            if (!File.Exists(licenseName) && !File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, licenseName)))
                throw new FileNotFoundException("Cannot find license '" + licenseName + "'.", licenseName);
            throw new InvalidOperationException("The license '" + licenseName + "' is not valid.");
        }
    }
}
