/*
 * Returns a new random GUID as a hyphenated 36-character lowercase string.
 */
using System;

namespace AlveLix
{
    public static class GuidClass
    {
        public static string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
