/*
 * Adds a GetValue extension that reads a NullableDecimal, giving zero when it is empty.
 */
using Nullables;
using PanSchema.DomainObject;

namespace BranoLor
{
    public static class Extend
    {
        public static decimal GetValue(this NullableDecimal value)
        {
            return value.HasValue ? value.Value : decimal.Zero;
        }
    }
}
