// Stand-in for Realm .NET (package Realm): RealmObject, the base of every entity, with the
// accessors that the woven entities call once they are managed.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Realms
{
    /// <summary>
    /// Unmanaged, an entity is a plain object. Once added, it is bound to a row of its realm: plain
    /// auto-properties keep living in the object itself, woven properties keep their values in the
    /// row (shared by every object bound to that row, e.g. after an upsert).
    /// </summary>
    public class RealmObject : INotifyPropertyChanged
    {
        internal RealmRow Row;
        internal Realm OwnerRealm;

        protected RealmObject()
        {
            // Getter-only IList<T> auto-properties without initializer get a usable list.
            RealmSchema.Of(GetType()).FillLists(this);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsManaged => Row != null;

        public Realm Realm => OwnerRealm;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private object GetValue(string name)
        {
            return Row != null && Row.Values.TryGetValue(name, out var value) ? value : null;
        }

        private void SetValue(string name, object value)
        {
            if (Row == null)
            {
                throw new InvalidOperationException("The object is not managed by a realm.");
            }
            Row.Values[name] = value;
            RaisePropertyChanged(name);
        }

        protected string GetStringValue(string propertyName) => (string)GetValue(propertyName);

        protected void SetStringValue(string propertyName, string value) => SetValue(propertyName, value);

        protected void SetStringValueUnique(string propertyName, string value) => SetValue(propertyName, value);

        protected bool GetBooleanValue(string propertyName) => GetValue(propertyName) is bool b && b;

        protected void SetBooleanValue(string propertyName, bool value) => SetValue(propertyName, value);

        protected RealmInteger<T> GetRealmIntegerValue<T>(string propertyName)
            where T : struct, IComparable<T>, IFormattable, IConvertible
        {
            return RealmInteger<T>.FromInt64(GetValue(propertyName) is long l ? l : 0);
        }

        protected void SetRealmIntegerValue<T>(string propertyName, RealmInteger<T> value)
            where T : struct, IComparable<T>, IFormattable, IConvertible
        {
            SetValue(propertyName, ((IRealmInteger)value).ToInt64());
        }

        protected RealmInteger<T>? GetNullableRealmIntegerValue<T>(string propertyName)
            where T : struct, IComparable<T>, IFormattable, IConvertible
        {
            return GetValue(propertyName) is long l ? RealmInteger<T>.FromInt64(l) : (RealmInteger<T>?)null;
        }

        protected void SetNullableRealmIntegerValue<T>(string propertyName, RealmInteger<T>? value)
            where T : struct, IComparable<T>, IFormattable, IConvertible
        {
            SetValue(propertyName, value.HasValue ? ((IRealmInteger)value.Value).ToInt64() : (object)null);
        }

        protected void SetNullableRealmIntegerValueUnique<T>(string propertyName, RealmInteger<T>? value)
            where T : struct, IComparable<T>, IFormattable, IConvertible
        {
            SetNullableRealmIntegerValue(propertyName, value);
        }

        protected DateTimeOffset GetDateTimeOffsetValue(string propertyName) => GetValue(propertyName) is DateTimeOffset d ? d : default;

        protected void SetDateTimeOffsetValue(string propertyName, DateTimeOffset value) => SetValue(propertyName, value);

        protected DateTimeOffset? GetNullableDateTimeOffsetValue(string propertyName) => (DateTimeOffset?)GetValue(propertyName);

        protected void SetNullableDateTimeOffsetValue(string propertyName, DateTimeOffset? value) => SetValue(propertyName, value);

        protected T GetObjectValue<T>(string propertyName) where T : RealmObject => (T)GetValue(propertyName);

        /// <summary>Linking an unmanaged object adds it to the realm (upserting by primary key).</summary>
        protected void SetObjectValue<T>(string propertyName, T value) where T : RealmObject
        {
            if (value != null && Row != null)
            {
                Row.Store.Add(OwnerRealm, value, true);
            }
            SetValue(propertyName, value);
        }

        /// <summary>The row's live list; objects added to it are added to the realm.</summary>
        protected IList<T> GetListValue<T>(string propertyName)
        {
            if (Row == null)
            {
                throw new InvalidOperationException("The object is not managed by a realm.");
            }
            if (!(GetValue(propertyName) is IList<T> list))
            {
                list = new RealmList<T>(this);
                Row.Values[propertyName] = list;
            }
            return list;
        }
    }

    /// <summary>One stored object: its canonical instance, and the values of its woven properties.</summary>
    internal sealed class RealmRow
    {
        public RealmRow(RealmStore store, RealmSchema schema, RealmObject obj)
        {
            Store = store;
            Schema = schema;
            Object = obj;
        }

        public RealmStore Store { get; }

        public RealmSchema Schema { get; }

        public RealmObject Object { get; }

        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public bool Removed { get; set; }
    }
}
