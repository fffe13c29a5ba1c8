// Stand-in for Spring.NET (Spring.Core): Spring.Objects.Factory.NoSuchObjectDefinitionException — GetObject of an
// unknown name.
using System;

namespace Spring.Objects.Factory
{
    public class NoSuchObjectDefinitionException : Exception
    {
        public NoSuchObjectDefinitionException(string name)
            : base("No object named '" + name + "' is defined") { }
    }
}
