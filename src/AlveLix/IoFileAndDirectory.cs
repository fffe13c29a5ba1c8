/*
 * Static helpers for files and directories. GetFileSize formats a byte count in the largest unit
 * it exceeds. CreateDirectory can refuse to build missing parent folders. DeleteDir removes a
 * folder and its contents, and does nothing when the folder is absent.
 */
using System;
using System.IO;

namespace AlveLix
{
    public static class IoFileAndDirectory
    {
        public static string GetFileSize(string FilePath)
        {
            FileInfo fileinfo = new FileInfo(FilePath);

            double filesize = fileinfo.Length;
            string oSize = Math.Round(filesize, 2).ToString() + "Bytes";
            // The tests use strict greater-than, so exactly 1024 bytes stays "1024Bytes", while
            // 1536 bytes becomes 1536 / 1024 = "1.5KB".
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


        /// <summary>
        /// 创建目录，recursive为false时只在上级目录存在时创建
        /// </summary>
        public static void CreateDirectory(string path, bool recursive)
        {
            // With recursive false, a path whose parent folder is missing is skipped silently
            // rather than throwing.
            if (!Directory.Exists(path) && (recursive || Directory.Exists(Path.GetDirectoryName(path))))
                Directory.CreateDirectory(path);
        }

        public static void createDirectory(string path)
        {
            CreateDirectory(path, true);
        }

        /// <summary>
        /// 删除目录及其下所有内容
        /// </summary>
        public static void DeleteDir(string path)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }
    }
}
