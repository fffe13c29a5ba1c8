// Stand-in for Spring.NET (Spring.Data): Spring.Data.Common.DbParameters — parameters made by the IDbProvider and kept
// in a list of their own; AdoTemplate copies them into each command it runs (so output values come back here).
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Spring.Data.Common
{
    public class DbParameters : IDbParameters
    {
        private readonly IDbProvider dbProvider;
        private readonly ParameterList parameters = new ParameterList();

        public DbParameters(IDbProvider dbProvider)
        {
            this.dbProvider = dbProvider;
        }

        public int Count
        {
            get { return parameters.Count; }
        }

        public IDataParameterCollection DataParameterCollection
        {
            get { return parameters; }
        }

        public IDataParameter this[int index]
        {
            get { return (IDataParameter)parameters[index]; }
            set { parameters[index] = value; }
        }

        public IDataParameter this[string parameterName]
        {
            get { return (IDataParameter)parameters[CollectionName(parameterName)]; }
            set { parameters[CollectionName(parameterName)] = value; }
        }

        public int Add(object parameterValue)
        {
            IDataParameter p = parameterValue as IDataParameter;
            if (p == null)
            {
                p = dbProvider.CreateParameter();
                p.Value = parameterValue ?? DBNull.Value;
            }
            return parameters.Add(p);
        }

        public IDbDataParameter Add(string name, Enum parameterType)
        {
            return AddParameter(name, parameterType, 0, ParameterDirection.Input, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public IDbDataParameter Add(string name, Enum parameterType, int size)
        {
            return AddParameter(name, parameterType, size, ParameterDirection.Input, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public IDbDataParameter Add(string name, Enum parameterType, int size, string sourceColumn)
        {
            return AddParameter(name, parameterType, size, ParameterDirection.Input, true, 0, 0, sourceColumn, DataRowVersion.Default, null);
        }

        public IDbDataParameter AddInOut(string name, Enum parameterType)
        {
            return AddParameter(name, parameterType, 0, ParameterDirection.InputOutput, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public IDbDataParameter AddInOut(string name, Enum parameterType, int size)
        {
            return AddParameter(name, parameterType, size, ParameterDirection.InputOutput, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public IDbDataParameter AddOut(string name, Enum parameterType)
        {
            return AddParameter(name, parameterType, 0, ParameterDirection.Output, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public IDbDataParameter AddOut(string name, Enum parameterType, int size)
        {
            return AddParameter(name, parameterType, size, ParameterDirection.Output, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public IDbDataParameter AddReturn(string name, Enum parameterType)
        {
            return AddParameter(name, parameterType, 0, ParameterDirection.ReturnValue, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public IDbDataParameter AddReturn(string name, Enum parameterType, int size)
        {
            return AddParameter(name, parameterType, size, ParameterDirection.ReturnValue, true, 0, 0, null, DataRowVersion.Default, null);
        }

        public void AddParameter(IDataParameter dbParameter)
        {
            parameters.Add(dbParameter);
        }

        public IDbDataParameter AddParameter(string name, Enum parameterType, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue)
        {
            return AddParameter(name, parameterType, 0, direction, isNullable, precision, scale, sourceColumn, sourceVersion, parameterValue);
        }

        public IDbDataParameter AddParameter(string name, Enum parameterType, int size, ParameterDirection direction, bool isNullable,
            byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object parameterValue)
        {
            IDbDataParameter p = dbProvider.CreateParameter();
            p.ParameterName = dbProvider.CreateParameterNameForCollection(name);
            SetType(p, parameterType);
            if (size > 0) p.Size = size;
            p.Direction = direction;
            if (precision > 0) p.Precision = precision;
            if (scale > 0) p.Scale = scale;
            if (sourceColumn != null) p.SourceColumn = sourceColumn;
            p.SourceVersion = sourceVersion;
            if (parameterValue != null) p.Value = parameterValue;
            parameters.Add(p);
            return p;
        }

        public void AddRange(Array values)
        {
            foreach (object v in values) Add(v);
        }

        public IDbDataParameter AddWithValue(string name, object parameterValue)
        {
            IDbDataParameter p = dbProvider.CreateParameter();
            p.ParameterName = dbProvider.CreateParameterNameForCollection(name);
            p.Value = parameterValue ?? DBNull.Value;
            parameters.Add(p);
            return p;
        }

        public object GetValue(string name)
        {
            return this[name].Value;
        }

        public void SetValue(string name, object parameterValue)
        {
            this[name].Value = parameterValue;
        }

        private string CollectionName(string name)
        {
            return dbProvider.CreateParameterNameForCollection(name);
        }

        /// <summary>DbType 直接设置；提供程序自己的类型枚举(如 OracleDbType)设置到参数上同类型的属性</summary>
        internal static void SetType(IDataParameter p, Enum parameterType)
        {
            if (parameterType == null) return;
            if (parameterType is DbType)
            {
                p.DbType = (DbType)parameterType;
                return;
            }
            PropertyInfo prop = p.GetType().GetProperties().FirstOrDefault(x => x.PropertyType == parameterType.GetType() && x.CanWrite);
            if (prop != null) prop.SetValue(p, parameterType, null);
        }

        /// <summary>按名称可查找的参数列表</summary>
        private class ParameterList : ArrayList, IDataParameterCollection
        {
            public object this[string parameterName]
            {
                get { return this[IndexOf(parameterName)]; }
                set { this[IndexOf(parameterName)] = value; }
            }

            public bool Contains(string parameterName)
            {
                return IndexOf(parameterName) >= 0;
            }

            public int IndexOf(string parameterName)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (string.Equals(((IDataParameter)this[i]).ParameterName, parameterName, StringComparison.OrdinalIgnoreCase)) return i;
                }
                return -1;
            }

            public void RemoveAt(string parameterName)
            {
                RemoveAt(IndexOf(parameterName));
            }
        }
    }
}
