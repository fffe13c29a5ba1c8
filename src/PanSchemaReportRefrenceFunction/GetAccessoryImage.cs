/*
 * Builds absolute URLs that report pages use for signature images and checkbox icons, and returns
 * cached report page images from session. Each URL starts with the host prefix from GetHostUrl,
 * which takes the scheme and application path from the current HTTP request, so these methods need
 * a live HttpContext. GetImageStream expects the "ReportImage" session entry to be filled
 * beforehand as a list of reports, each a list of page streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.IO;
using System.Web;
using System.Web.Configuration;

using VelnoNor.Utils;


namespace PanSchemaReportRefrenceFunction
{
    public class GetAccessoryImage
    {
        public static string GetImage(decimal idValue, string cardName, string imageName)
        {         
            try
            {
                // Each query value is URL-encoded, so card or document names with spaces,
                // ampersands or other reserved characters stay inside their own parameter.
                string url = @GetHostUrl()+"api/Accessory/GetSignImage?recordId=" +HttpUtility.UrlEncode( idValue.ToString()) +
                      "&cardName=" +HttpUtility.UrlEncode( cardName) +
                      "&docName=" +HttpUtility.UrlEncode( imageName);
                
                return url;
            }
            catch (System.Exception)
            {
                throw;
            }
        }


        public static string GetCheckImage(bool flag)
        {
            // A true flag gives the ticked icon and false gives the empty one, both served from
            // the site's WebPage/images folder.
            string url= GetHostUrl()+"WebPage/images/" +(flag ? @"check-box.png" : @"blank-check-box.png") ;

            return url;
        }

        private static string GetHostUrl()
        {
            string url = "";

            // When URL translation is on and the caller reached the site through the configured
            // extranet host, the link is rewritten to the intranet host and only the scheme is
            // kept.
            if (VelnoNor.Utils.AppConfigUtil.appConfigXML.UrlTrans.EnableUrlTrans && HttpContext.Current.Request.Url.Authority.Contains(VelnoNor.Utils.AppConfigUtil.appConfigXML.UrlTrans.Extranet))
            {
                // ApplicationPath "/" becomes "" and "/app" becomes "app/", so the result ends in
                // "host/" or "host/app/" and callers can append a relative path.
                url =HttpContext.Current.Request.Url.Scheme + "://" + VelnoNor.Utils.AppConfigUtil.appConfigXML.UrlTrans.Intranet + "/" + VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath).TrimStart('/');
            }
            else
            {
                url =HttpContext.Current.Request.Url.Scheme + "://"+ HttpContext.Current.Request.Url.Authority+"/" + VirtualPathUtility.AppendTrailingSlash(HttpContext.Current.Request.ApplicationPath).TrimStart('/');
            }

            return url;
        }
        public static byte[] GetImageStream(int reportIndex, int pageIndex)
        {
            var imageList = (List<List<Stream>>)HttpContext.Current.Session[@"ReportImage"];
            var image = imageList[reportIndex][pageIndex];
            // The stream is rewound before reading, so repeated calls for the same page return the
            // full image again.
            image.Position = 0;
            var strBase64 = new byte[image.Length];
            image.Read(strBase64, 0, (int)image.Length);
            return strBase64;
        }
    }



}
