// Stand-in for Spring.NET (Spring.Aop): Spring.Aop.Framework.ProxyFactory — wraps a target in a proxy of its
// interfaces that runs the added advices (before advice, around interceptors, throws advice) on every call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using AopAlliance.Aop;
using AopAlliance.Intercept;

namespace Spring.Aop.Framework
{
    public class ProxyFactory
    {
        private readonly object target;
        private readonly List<IAdvice> advices = new List<IAdvice>();

        public ProxyFactory(object target)
        {
            this.target = target;
        }

        public void AddAdvice(IAdvice advice)
        {
            advices.Add(advice);
        }

        /// <summary>代理对象，可转换为目标实现的任一接口</summary>
        public object GetProxy()
        {
            return new AdvisedProxy(target, advices.ToList()).GetTransparentProxy();
        }

        private class AdvisedProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly object target;
            private readonly List<IAdvice> advices;

            public AdvisedProxy(object target, List<IAdvice> advices)
                : base(target.GetType().GetInterfaces()[0])
            {
                this.target = target;
                this.advices = advices;
            }

            public string TypeName
            {
                get { return target.GetType().FullName; }
                set { }
            }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsInstanceOfType(target);
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                MethodInfo method = (MethodInfo)call.MethodBase;
                object[] args = call.Args;
                try
                {
                    // Every before advice runs ahead of every interceptor, whatever order they
                    // were added in, whereas Spring.NET runs the advice chain in the order of the
                    // AddAdvice calls.
                    foreach (Spring.Aop.IMethodBeforeAdvice before in advices.OfType<Spring.Aop.IMethodBeforeAdvice>())
                    {
                        before.Before(method, args, target);
                    }
                    object ret = new Invocation(method, args, target, advices.OfType<IMethodInterceptor>().ToList(), 0).Proceed();
                    return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    try
                    {
                        AfterThrowing(ex);
                    }
                    catch (Exception replaced)
                    {
                        return new ReturnMessage(replaced, call);
                    }
                    return new ReturnMessage(ex, call);
                }
            }

            private void AfterThrowing(Exception ex)
            {
                foreach (Spring.Aop.IThrowsAdvice advice in advices.OfType<Spring.Aop.IThrowsAdvice>())
                {
                    // Only a one-parameter AfterThrowing is found here, whereas Spring.NET also
                    // calls the four-parameter form that takes the method, arguments, target and
                    // exception.
                    MethodInfo handler = advice.GetType().GetMethods().FirstOrDefault(m => m.Name == "AfterThrowing"
                        && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.IsInstanceOfType(ex));
                    if (handler == null) continue;
                    try
                    {
                        handler.Invoke(advice, new object[] { ex });
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
            }
        }

        private class Invocation : IMethodInvocation
        {
            private readonly List<IMethodInterceptor> interceptors;
            private readonly int index;

            public Invocation(MethodInfo method, object[] args, object target, List<IMethodInterceptor> interceptors, int index)
            {
                Method = method;
                Arguments = args;
                This = target;
                this.interceptors = interceptors;
                this.index = index;
            }

            public MethodInfo Method { get; private set; }
            public object[] Arguments { get; private set; }
            private object This { get; set; }

            public object Proceed()
            {
                if (index < interceptors.Count)
                {
                    return interceptors[index].Invoke(new Invocation(Method, Arguments, This, interceptors, index + 1));
                }
                try
                {
                    return Method.Invoke(This, Arguments);
                }
                catch (TargetInvocationException e)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            }
        }
    }
}
