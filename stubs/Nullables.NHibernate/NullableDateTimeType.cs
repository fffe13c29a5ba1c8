// Stand-in for NHibernate Contrib Nullables.NHibernate: NullableDateTime ↔ timestamp column.
using System;
using System.Data;

namespace Nullables.NHibernate
{
    public class NullableDateTimeType : NullableTypeBase<NullableDateTime>
    {
        public NullableDateTimeType() : base(DbType.DateTime)
        {
        }

        protected override NullableDateTime FromColumn(object value) { return Convert.ToDateTime(value); }
        protected override object ToColumn(NullableDateTime value) { return value.HasValue ? (object)value.Value : DBNull.Value; }
    }
}
