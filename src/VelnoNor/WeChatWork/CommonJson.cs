/*
 * Declares the two request verbs, GET and POST, for sending common JSON.
 */
using System.Web;


namespace VelnoNor.WeChatWork
{
    /// <summary>
    /// 发送公共JSON的操作
    /// </summary>
    public enum CommonJsonSendType
    {
        GET,
        POST
    }
}
