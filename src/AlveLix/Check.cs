/*
 * Reports whether a value is null or DBNull; the other helpers here delegate their null test to
 * it.
 */
using System;

namespace AlveLix
{
    /// <summary>
    /// 值检查
    /// </summary>
    public static class Check
    {
        public static bool IsNullOrDBNull(object obj)
        {
            return obj == null || obj is DBNull;
        }
    }
}
