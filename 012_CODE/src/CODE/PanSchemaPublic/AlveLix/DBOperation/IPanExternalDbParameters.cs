using System;
using System.Data;

namespace AlveLix.DBOperation
{
    /// <summary>
    /// 插件使用的数据库参数集合（实现见 PanExternalDbParameters）
    /// </summary>
    public interface IPanExternalDbParameters
    {
        int Add(object parameterValue);
        IDbDataParameter Add(string name, Enum parameterType);
        IDbDataParameter Add(string name, Enum parameterType, int size);
        IDbDataParameter Add(string name, Enum parameterType, int size, string sourceColumn);
        IDbDataParameter AddInOut(string name, Enum parameterType);
        IDbDataParameter AddInOut(string name, Enum parameterType, int size);
        IDbDataParameter AddOut(string name, Enum parameterType);
        IDbDataParameter AddOut(string name, Enum parameterType, int size);
        void AddParameter(IDataParameter dbParameter);
        IDbDataParameter AddParameter(string name, Enum parameterType, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue);
        IDbDataParameter AddParameter(string name, Enum parameterType, int size, ParameterDirection direction, bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue);
        void AddRange(Array values);
        IDbDataParameter AddReturn(string name, Enum parameterType);
        IDbDataParameter AddReturn(string name, Enum parameterType, int size);
        IDbDataParameter AddWithValue(string name, object parameterValue);
        void DeriveParameters(string storedProcedureName);
        object GetValue(string name);
        void SetValue(string name, object parameterValue);
        int Count { get; }
        IDataParameterCollection DataParameterCollection { get; }
        IDataParameter this[int index] { get; set; }
        IDataParameter this[string parameterName] { get; set; }
    }
}
