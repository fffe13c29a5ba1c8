/*
 * Serves a captcha image: a new four-character code is generated, upper-cased, stored in the
 * session under "VerificationCode", and drawn into image bytes that are returned with an
 * image/Jpeg content type.
 */
using VelnoNor.Models;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace VelnoNor.Controllers
{
    public class VerificationCodeController : BaseApiController
    {
        [System.Web.Http.HttpGet]
        public HttpResponseMessage getCodeImg()
        {
            //创建新验证码，保存在Session中
            string createRandomCode = VerificationCodeHelper.CreateRandomCode(4).ToUpper();
            // Each request replaces the code stored by the one before, so the session keeps only
            // the code of the image served most recently.
            HttpContext.Current.Session["VerificationCode"] = createRandomCode;

            //初始化http返回值
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK);
            string mediaType = "image/Jpeg";

            //把图片信息存进返回流
            httpResponseMessage.Content = new ByteArrayContent(VerificationCodeHelper.CreateValidateGraphic(createRandomCode));
            httpResponseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue(mediaType);

            return httpResponseMessage;
        }
    }
}
