/*
 * Declares a parameter collection for plug-in database calls. Parameters are added by name, with a
 * type given as any Enum and an optional size, or directly with a value, and they can be read back
 * by position.
 */
using System;
using System.Data;

namespace AlveLix.DBOperation
{
    /// <summary>
    /// 插件使用的数据库参数集合（实现见 PanExternalDbParameters）
    /// </summary>
    public interface IPanExternalDbParameters
    {
        IDbDataParameter Add(string name, Enum parameterType);
        IDbDataParameter Add(string name, Enum parameterType, int size);
        IDbDataParameter AddOut(string name, Enum parameterType);
        IDbDataParameter AddOut(string name, Enum parameterType, int size);
        IDbDataParameter AddWithValue(string name, object parameterValue);
        int Count { get; }
        IDataParameter this[int index] { get; }
    }
}
