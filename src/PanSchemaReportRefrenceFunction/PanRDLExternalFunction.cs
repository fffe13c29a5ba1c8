/*
 * Helper functions that reports call from their expressions: decrypting field values, spelling
 * amounts and dates in upper-case form, building the approver signature image URL, and reading an
 * image path prefix from an XML config file. Every call to GetExternalImagePrefixPath deserializes
 * that file again. The usedInWeb flag picks where the file is looked for.
 */
using System;
using System.Web;
using AlveLix;
using VelnoNor.FileManipuLation;
using System.IO;
namespace PanSchemaReportRefrenceFunction
{
    public static  class PanRDLExternalFunction
    {
        private const string reportDesignConfigFileName = "ReportDesignConfig.xml";
        public static string FieldValueDecrypt(string beforeString)
        {
            // Null, empty or whitespace input gives an empty string without calling the decryptor.
            if (string.IsNullOrWhiteSpace(beforeString))
            {
                return "";
            }
            else
            return StringDesEncryptDecrypt.DesDecrypt(beforeString);
        }

        public static string CNYToUpper(decimal val)
        {
            return CNYProcess.ConvertToCNYUpper(val);
        }

        public static string DateToUpper(DateTime date)
        { 
            return DateConvert .DateToUpper (date );
        }

       public static string GetExternalImagePrefixPath(bool usedInWeb)
        {
            var reportDesignConfig = GetReportDesignConfig(usedInWeb);
            // A null deserialization result falls back to an empty prefix.
            if (reportDesignConfig != null)
            {
                return reportDesignConfig.ExternalImagePrefixPath;
            }
            else
            {
                return string.Empty;
            }
        }
        public static string GeApproverSignImagePath(decimal currentRecordID,string docType, string approvedTitle, int repeatXCount)
       {
            // Unlike GetHostUrl in GetAccessoryImage, this uses the request's own authority and
            // does not apply extranet-to-intranet translation.
            string url = HttpContext.Current.Request.Url.Scheme + "://"
                     + HttpContext.Current.Request.Url.Authority + "/" + VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath).TrimStart('/');

            return url  
                + "api/Accessory/GetApproverSignImage?currentRecordID=" + HttpUtility.UrlEncode(currentRecordID.ToString()) +
                  "&docType=" + HttpUtility.UrlEncode(docType) +
                  "&approvedTitle=" + HttpUtility.UrlEncode(approvedTitle) +
                  "&repeatXCount=" + HttpUtility.UrlEncode(repeatXCount.ToString()); 

            
        } 

        private static PanSchemaReportDesignConfig GetReportDesignConfig(bool usedInWeb)
        {
            return (PanSchemaReportDesignConfig)XmlSerialize.ToObject(
                GetReportDesignConfigFilePath(usedInWeb), typeof(PanSchemaReportDesignConfig));
        }

        private static string GetReportDesignConfigFilePath(bool usedInWeb)
        {
            if (usedInWeb)
            {
                // BaseDirectory "C:\site\bin\" with its trailing separator gives "C:\site\bin" and
                // then "C:\site", so the file is
                // "C:\site\ReportDesignConfig\ReportDesignConfig.xml".
                return Path.Combine(Path.Combine(
                    Path.GetDirectoryName(
                        Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory)), @"ReportDesignConfig"), reportDesignConfigFileName);
            }
            else
            {
                // Outside the web the file is looked up in the process working directory, so the
                // result depends on where the process was started.
                return Path.Combine(Environment.CurrentDirectory, reportDesignConfigFileName);
            }
        }
    }

    /// <summary>
    /// Target type for the XML deserialization of ReportDesignConfig.xml.
    /// </summary>
    public class PanSchemaReportDesignConfig
    {
        /// <summary>
        /// Starts as an empty string, so an instance whose prefix is never set still returns "" and
        /// not null.
        /// </summary>
        private string _ExternalImagePrefixPath = string.Empty;

        public string ExternalImagePrefixPath
        {
            get
            {
                return _ExternalImagePrefixPath;
            }

            set
            {
                _ExternalImagePrefixPath = value;
            }
        }
    }
}
