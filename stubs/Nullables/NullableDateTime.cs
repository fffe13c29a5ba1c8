// Stand-in for NHibernate Contrib Nullables (Nullables.dll): a DateTime that may hold no value (a NULL column).
using System;
using System.Globalization;

namespace Nullables
{
    public struct NullableDateTime
    {
        public static readonly NullableDateTime Default = new NullableDateTime();

        private readonly DateTime _value;
        private readonly bool _hasValue;

        public NullableDateTime(DateTime value)
        {
            _value = value;
            _hasValue = true;
        }

        public bool HasValue { get { return _hasValue; } }

        public DateTime Value
        {
            get
            {
                if (!_hasValue) throw new InvalidOperationException("Nullable type must have a value.");
                return _value;
            }
        }

        public static implicit operator NullableDateTime(DateTime value) { return new NullableDateTime(value); }
        public static implicit operator NullableDateTime(DBNull value) { return Default; }
        public static explicit operator DateTime(NullableDateTime value) { return value.Value; }

        public static bool operator ==(NullableDateTime x, NullableDateTime y) { return x.Equals(y); }
        public static bool operator !=(NullableDateTime x, NullableDateTime y) { return !x.Equals(y); }

        /// <summary>空串得到无值</summary>
        public static NullableDateTime Parse(string s)
        {
            return string.IsNullOrWhiteSpace(s) ? Default : new NullableDateTime(DateTime.Parse(s, CultureInfo.CurrentCulture));
        }

        public override bool Equals(object obj)
        {
            if (!(obj is NullableDateTime)) return false;
            NullableDateTime other = (NullableDateTime)obj;
            return _hasValue == other._hasValue && (!_hasValue || _value == other._value);
        }

        public override int GetHashCode() { return _hasValue ? _value.GetHashCode() : 0; }
        public override string ToString() { return _hasValue ? _value.ToString() : string.Empty; }
    }
}
