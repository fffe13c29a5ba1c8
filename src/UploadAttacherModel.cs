/*
 * Finds the physical upload directory once and caches it in a static field, using the configured
 * uploads path or, when that is blank, an Uploads folder under the application root.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using AlveLix;

public static class UploadAttacherModel
{
    private static String _UploadPath;
    public static String UploadPath
    {
        get
        {
            if (_UploadPath == null)
            {
                _UploadPath = PanEnvironment.UploadsPath;
                if (StringProecss.IsNullOrBlank(_UploadPath))
                {

                    _UploadPath = Path.Combine(HttpContext.Current.Request.PhysicalApplicationPath,
                        "Uploads");
                }
            }
            return _UploadPath;
        }
    }

}
