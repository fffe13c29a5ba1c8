/*
 * Reads application settings from AppConfig.xml in the application base directory with
 * XmlSerializer, on the first read of appConfigXML, and keeps the result for later reads. Each
 * section class maps one child element of the AppConfig root, and its public fields map to
 * elements of the same name.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace VelnoNor.Utils
{
    /// <summary>
    /// 应用配置(站点根目录 AppConfig.xml)
    /// </summary>
    public static class AppConfigUtil
    {
        /// <summary>
        /// The path is built from the base directory, not the process's current directory.
        /// </summary>
        public static readonly string ConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppConfig.xml");
        private static AppConfigXML _appConfigXML;

        public static AppConfigXML appConfigXML
        {
            get
            {
                // If the file is missing, File.OpenRead throws and nothing is cached, so the next
                // access tries again.
                if (_appConfigXML == null)
                {
                    using (FileStream fs = File.OpenRead(ConfigFile))
                    {
                        _appConfigXML = (AppConfigXML)new XmlSerializer(typeof(AppConfigXML)).Deserialize(fs);
                    }
                }
                return _appConfigXML;
            }
        }
    }

    [XmlRoot("AppConfig")]
    public class AppConfigXML
    {
        /// <summary>
        /// The initialisers leave a section missing from the file as an object with false flags and
        /// null strings instead of null.
        /// </summary>
        public AttacheManagerConfig AttacheManager = new AttacheManagerConfig();
        public OcrManagerConfig OcrManager = new OcrManagerConfig();
        public ProjectInfoConfig ProjectInfo = new ProjectInfoConfig();
        public UrlTransConfig UrlTrans = new UrlTransConfig();
    }

    /// <summary>附件存储：是否存二进制、是否存在另外的附件库及其连接串</summary>
    public class AttacheManagerConfig
    {
        public bool AttacherByte;
        public bool AttacherByteInExtraDB;
        public string ConnectionString;
    }

    public class OcrManagerConfig
    {
        public bool EnableOCR;
        public bool IsOCRAutoVerify;
    }

    public class ProjectInfoConfig
    {
        public bool TaskEnable;
        public bool EnableOFD;
        public bool IsForcePaw;
        public bool QuestionAssistant;
    }

    /// <summary>内外网地址转换</summary>
    public class UrlTransConfig
    {
        public bool EnableUrlTrans;
        public string Extranet;
        public string Intranet;
    }
}
