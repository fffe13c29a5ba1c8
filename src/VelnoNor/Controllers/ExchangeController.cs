/*
 * Exposes one HTTP GET action that builds a PanFile from the controller's CurrentComponent and
 * returns the response message that object produces for a GET request.
 */
using System.Net.Http;
using System.Web.Http;
using AlveLix;
using SelvaNo.Base;
using System.Web.Http.Results;
using VelnoNor.FileManipuLation;

namespace VelnoNor.Controllers
{
    /// <summary>
    /// 数据交换接口
    /// </summary>
    public class ExchangeController : BaseApiController
    {

        /// <summary>
        /// 根据基础档案编码获取档案
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage GetMessage()
        {
            PanFile htfile = new PanFile(this.CurrentComponent);

            return htfile.GetHttpResultGet();
        }


    }
}
