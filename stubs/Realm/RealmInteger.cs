// Stand-in for Realm .NET (package Realm): RealmInteger<T>, the integer wrapper the woven
// accessors return.
using System;

namespace Realms
{
    internal interface IRealmInteger
    {
        long ToInt64();
    }

    /// <summary>
    /// Unlike Realm's RealmInteger, this stub has no Increment or Decrement, so a stored value
    /// changes only by assignment.
    /// </summary>
    public struct RealmInteger<T> : IRealmInteger, IEquatable<RealmInteger<T>>
        where T : struct, IComparable<T>, IFormattable, IConvertible
    {
        private readonly T _value;

        private RealmInteger(T value)
        {
            _value = value;
        }

        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);

        public static implicit operator T(RealmInteger<T> value) => value._value;

        internal static RealmInteger<T> FromInt64(long value) => new RealmInteger<T>((T)Convert.ChangeType(value, typeof(T)));

        long IRealmInteger.ToInt64() => _value.ToInt64(null);

        public bool Equals(RealmInteger<T> other) => _value.Equals(other._value);

        public override bool Equals(object obj) => obj is RealmInteger<T> other && Equals(other);

        public override int GetHashCode() => _value.GetHashCode();

        public override string ToString() => _value.ToString();
    }
}
