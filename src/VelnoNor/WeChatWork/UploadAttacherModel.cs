/*
 * Resolves the upload directory on first read and caches it in a static field: the configured
 * PanEnvironment.UploadsPath, or an Uploads folder under the application's physical path when that
 * setting is blank.
 */
using AlveLix;
using System;
using System.Web;

namespace VelnoNor.WeChatWork
{
    public static class UploadAttacherModel
    {
        private static String _UploadPath = null;
        public static String UploadPath
        {
            get
            {
                if (_UploadPath == null)
                {
                    _UploadPath = PanEnvironment.UploadsPath;
                    if (StringProecss.IsNullOrBlank(_UploadPath))
                    {
                        // This reads HttpContext.Current, so the first read with a blank setting
                        // must happen during a request.
                        _UploadPath = System.IO.Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath, "Uploads"); 
                    }
                }
                return _UploadPath;
            }
        }
    }
}
