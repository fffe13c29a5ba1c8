// Stand-in for Spring.NET (Spring.Core): Spring.Context.Support.ContextRegistry — holds the application context the
// start-up (Global.asax) built and registered.
using System;

namespace Spring.Context.Support
{
    public static class ContextRegistry
    {
        private static IApplicationContext context;

        public static void RegisterContext(IApplicationContext ctx)
        {
            context = ctx;
        }

        public static IApplicationContext GetContext()
        {
            if (context == null)
            {
                throw new InvalidOperationException("No application context registered (ContextRegistry.RegisterContext)");
            }
            return context;
        }
    }
}
