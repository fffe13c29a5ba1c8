// Stand-in for NHibernate Contrib Nullables.NHibernate: maps a Nullables value type to a nullable column
// (mapping: type="Nullables.NHibernate.NullableDecimalType, Nullables.NHibernate").
using System;
using System.Data;
using System.Data.Common;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace Nullables.NHibernate
{
    public abstract class NullableTypeBase<T> : IUserType where T : struct
    {
        private readonly SqlType _sqlType;

        protected NullableTypeBase(DbType dbType)
        {
            _sqlType = new SqlType(dbType);
        }

        /// <summary>列值（非空）转成可空类型</summary>
        protected abstract T FromColumn(object value);

        /// <summary>可空类型转成列值，无值为 DBNull</summary>
        protected abstract object ToColumn(T value);

        public SqlType[] SqlTypes { get { return new[] { _sqlType }; } }
        public Type ReturnedType { get { return typeof(T); } }
        public bool IsMutable { get { return false; } }

        public new bool Equals(object x, object y) { return object.Equals(x, y); }
        public int GetHashCode(object x) { return x == null ? 0 : x.GetHashCode(); }

        public object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner)
        {
            int i = rs.GetOrdinal(names[0]);
            return rs.IsDBNull(i) ? default(T) : FromColumn(rs.GetValue(i));
        }

        public void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session)
        {
            cmd.Parameters[index].Value = value == null ? DBNull.Value : ToColumn((T)value);
        }

        public object DeepCopy(object value) { return value; }
        public object Replace(object original, object target, object owner) { return original; }
        public object Assemble(object cached, object owner) { return cached; }
        public object Disassemble(object value) { return value; }
    }
}
