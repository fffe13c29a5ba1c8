/*
 * Produces lowercase hex MD5 digests of strings or of objects serialized to XML, and decrypts a
 * DES-encrypted zip file into a directory. For objects, the serializer writes into a MemoryStream
 * that the stream overload rewinds before hashing.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace AlveLix
{
    public static class Compress
    {
        public static string GetSerializableObjectMD5Code(object obj)
        {
            return GetMD5Code(GetGetSerializableObjectStream(obj));
        }

        public static Stream GetGetSerializableObjectStream(object obj)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                // The stream goes back to the caller undisposed and positioned at its end.
                MemoryStream stream = new MemoryStream();
                serializer.Serialize(stream, obj);
                stream.Flush();
                return stream;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static string GetMD5Code(Stream stream)
        {
            MD5 md5 = MD5.Create();
            // Serialization leaves the position at the end, so without this rewind the hash would
            // cover no bytes.
            stream.Position = 0;
            byte[] bytes = md5.ComputeHash(stream);
            string md5Code = "";
            foreach (byte b in bytes)
                md5Code += b.ToString("x").PadLeft(2, '0');
            return md5Code;
        }

        public static string GetMD5Code(string stringValue)
        {
            // The digest depends on Encoding.Default, so non-ASCII text may hash differently where
            // that encoding differs.
            byte[] data = Encoding.Default.GetBytes(stringValue);
            MD5 md5 = MD5.Create();
            byte[] bytes = md5.ComputeHash(data);
            string md5Code = "";
            foreach (byte b in bytes)
                md5Code += b.ToString("x").PadLeft(2, '0');
            return md5Code;
        }

        /// <summary>
        /// 解密DES加密(同 StringDesEncryptDecrypt 的密钥)的压缩文件(zip)，并解压到目标目录
        /// </summary>
        public static void DesDecryptDecompressDir(string compressFile, string desDir)
        {
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (FileStream fs = File.OpenRead(compressFile))
            using (CryptoStream cs = new CryptoStream(fs, des.CreateDecryptor(VelnoNor.FileManipuLation.StringDesEncryptDecrypt.Key, VelnoNor.FileManipuLation.StringDesEncryptDecrypt.IV), CryptoStreamMode.Read))
            {
                // CryptoStream cannot seek, so the decrypted zip is buffered in memory and rewound
                // before extraction.
                MemoryStream zip = new MemoryStream();
                cs.CopyTo(zip);
                zip.Position = 0;
                // Existing files in the target directory are overwritten.
                new ICSharpCode.SharpZipLib.Zip.FastZip().ExtractZip(zip, desDir, ICSharpCode.SharpZipLib.Zip.FastZip.Overwrite.Always, null, null, null, true, true);
            }
        }
    }
}
