using System;
using System.IO;

namespace SelvaNo.Common
{
    public static class IoFileAndDirectory
    {
        public static string GetFileSize(string FilePath)
        {
            FileInfo fileinfo = new FileInfo(FilePath);

            double filesize = fileinfo.Length;
            string oSize = Math.Round(filesize, 2).ToString() + "Bytes";
            if (filesize > 1024 * 1024 * 1024)    //GB
            {
                filesize = Math.Round(filesize / (1024 * 1024 * 1024), 2);

                oSize = filesize.ToString() + "G";
            }
            else if (filesize > 1024 * 1024)      //M
            {
                filesize = Math.Round(filesize / (1024 * 1024), 2);

                oSize = filesize.ToString() + "M";
            }
            else if (filesize > 1024)             //KB
            {
                filesize = Math.Round(filesize / 1024, 2);

                oSize = filesize.ToString() + "KB";
            }
            return oSize;
        }

    }
}
