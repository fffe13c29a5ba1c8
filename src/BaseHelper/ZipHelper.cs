/*
 * Unpacks a zip file into a target directory with SharpZipLib's FastZip, passing null as the file
 * filter argument.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace BaseHelper
{
    /// <summary>
    /// 压缩文件处理
    /// </summary>
    public static class ZipHelper
    {
        /// <summary>
        /// 解压zip文件到指定目录
        /// </summary>
        public static void ZipDeCompress(string zipFile, string targetDir)
        {
            new FastZip().ExtractZip(zipFile, targetDir, null);
        }
    }
}
