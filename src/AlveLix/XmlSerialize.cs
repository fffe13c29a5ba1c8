/*
 * Reads an object back from an XML file with XmlSerializer.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace AlveLix
{
    /// <summary>
    /// XML 序列化
    /// </summary>
    public static class XmlSerialize
    {
        /// <summary>
        /// 从 XML 文件反序列化为对象；文件不存在时返回 null
        /// </summary>
        public static object ToObject(string path, Type type)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            // The file is opened read-only and closed after deserialising; malformed content
            // throws instead of returning null.
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return new XmlSerializer(type).Deserialize(fs);
            }
        }
    }
}
