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
            stream.Position = 0;
            byte[] bytes = md5.ComputeHash(stream);
            string md5Code = "";
            foreach (byte b in bytes)
                md5Code += b.ToString("x").PadLeft(2, '0');
            return md5Code;
        }

        public static string GetMD5Code(string stringValue)
        {
            byte[] data = Encoding.Default.GetBytes(stringValue);
            MD5 md5 = MD5.Create();
            byte[] bytes = md5.ComputeHash(data);
            string md5Code = "";
            foreach (byte b in bytes)
                md5Code += b.ToString("x").PadLeft(2, '0');
            return md5Code;
        }
    }
}
