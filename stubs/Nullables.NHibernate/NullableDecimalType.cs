// Stand-in for NHibernate Contrib Nullables.NHibernate: NullableDecimal ↔ numeric column.
using System;
using System.Data;

namespace Nullables.NHibernate
{
    public class NullableDecimalType : NullableTypeBase<NullableDecimal>
    {
        public NullableDecimalType() : base(DbType.Decimal)
        {
        }

        protected override NullableDecimal FromColumn(object value) { return Convert.ToDecimal(value); }
        protected override object ToColumn(NullableDecimal value) { return value.HasValue ? (object)value.Value : DBNull.Value; }
    }
}
