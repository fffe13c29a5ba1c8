// Stand-in for NHibernate Contrib Nullables (Nullables.dll): a decimal that may hold no value (a NULL column).
using System;
using System.Globalization;

namespace Nullables
{
    public struct NullableDecimal
    {
        public static readonly NullableDecimal Default = new NullableDecimal();

        private readonly decimal _value;
        private readonly bool _hasValue;

        public NullableDecimal(decimal value)
        {
            _value = value;
            _hasValue = true;
        }

        public bool HasValue { get { return _hasValue; } }

        public decimal Value
        {
            get
            {
                if (!_hasValue) throw new InvalidOperationException("Nullable type must have a value.");
                return _value;
            }
        }

        public static implicit operator NullableDecimal(decimal value) { return new NullableDecimal(value); }
        public static implicit operator NullableDecimal(DBNull value) { return Default; }
        public static explicit operator decimal(NullableDecimal value) { return value.Value; }

        public static bool operator ==(NullableDecimal x, NullableDecimal y) { return x.Equals(y); }
        public static bool operator !=(NullableDecimal x, NullableDecimal y) { return !x.Equals(y); }

        public static NullableDecimal operator +(NullableDecimal x, NullableDecimal y) { return x._hasValue && y._hasValue ? x._value + y._value : Default; }
        public static NullableDecimal operator -(NullableDecimal x, NullableDecimal y) { return x._hasValue && y._hasValue ? x._value - y._value : Default; }

        /// <summary>空串得到无值</summary>
        public static NullableDecimal Parse(string s)
        {
            return string.IsNullOrWhiteSpace(s) ? Default : new NullableDecimal(decimal.Parse(s, CultureInfo.CurrentCulture));
        }

        public override bool Equals(object obj)
        {
            if (!(obj is NullableDecimal)) return false;
            NullableDecimal other = (NullableDecimal)obj;
            return _hasValue == other._hasValue && (!_hasValue || _value == other._value);
        }

        public override int GetHashCode() { return _hasValue ? _value.GetHashCode() : 0; }
        public override string ToString() { return _hasValue ? _value.ToString() : string.Empty; }
    }
}
