// Stand-in for Spring.NET (Spring.Aop): the advice interfaces — AopAlliance.Aop.IAdvice, AopAlliance.Intercept
// IMethodInterceptor/IMethodInvocation (around advice), Spring.Aop.IMethodBeforeAdvice and IThrowsAdvice (marker; the
// proxy calls its public AfterThrowing(ExceptionType) method whose parameter fits the thrown exception).
using System.Reflection;

namespace AopAlliance.Aop
{
    public interface IAdvice
    {
    }
}

namespace AopAlliance.Intercept
{
    public interface IMethodInvocation
    {
        MethodInfo Method { get; }
        object[] Arguments { get; }
        object Proceed();
    }

    public interface IMethodInterceptor : AopAlliance.Aop.IAdvice
    {
        object Invoke(IMethodInvocation invocation);
    }
}

namespace Spring.Aop
{
    public interface IMethodBeforeAdvice : AopAlliance.Aop.IAdvice
    {
        void Before(MethodInfo method, object[] args, object target);
    }

    public interface IThrowsAdvice : AopAlliance.Aop.IAdvice
    {
    }
}
