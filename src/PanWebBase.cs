/*
 * Base for mobile service pages. It builds a RunServerFunctionClass from the current HTTP context
 * and keeps the session of an online user. When no user is online, it either throws or falls back
 * to an anonymous session, and subclasses then work through RunServerFunctionObject.
 */
using System;
using System.Web;
using VelnoNor.Service;

/// <summary>
/// 移动服务访问基类：按请求头中的token恢复用户会话，提供服务器端服务入口
/// </summary>
public class PanWebBase
{
    /// <summary>
    /// 服务器端服务入口
    /// </summary>
    protected RunServerFunctionClass RunServerFunctionObject;

    /// <summary>
    /// Defaults to requiring a session, so a request with no online user throws.
    /// </summary>
    public PanWebBase()
        : this(true)
    {
    }

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="isCheckSession">是否检查登录状态；不检查时未登录则以匿名身份访问</param>
    public PanWebBase(bool isCheckSession)
    {
        RunServerFunctionObject = new RunServerFunctionClass(HttpContext.Current);
        if (!RunServerFunctionObject.CheckOnLine())
        {
            if (isCheckSession)
            {
                throw new Exception("登录超时");
            }
            // Reached only when CheckOnLine returned false and isCheckSession is false.
            RunServerFunctionObject.CreateAnonymousSession();
        }
    }

    /// <summary>
    /// 不依赖Http上下文，以匿名身份创建会话
    /// </summary>
    protected void VLoginWithoutHttpContext()
    {
        // Replaces the object built in the constructor, which always runs first, and drops that
        // earlier instance.
        RunServerFunctionObject = new RunServerFunctionClass();
        RunServerFunctionObject.CreateAnonymousSession();
    }
}
