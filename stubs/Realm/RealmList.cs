// Stand-in for Realm .NET (package Realm): the live list behind IList<T> properties of managed
// objects.
using System.Collections;
using System.Collections.Generic;

namespace Realms
{
    internal interface IRealmList : IEnumerable
    {
        void AddCore(object item, bool update);

        void ClearCore();

        void RemoveRows(HashSet<RealmRow> rows);
    }

    /// <summary>
    /// A list owned by a managed object. An unmanaged object put into it is added to the realm
    /// (upserting by primary key). Enumeration works on a snapshot, so callers may remove while
    /// iterating.
    /// </summary>
    internal sealed class RealmList<T> : IList<T>, IReadOnlyList<T>, IRealmList
    {
        private readonly List<T> _items = new List<T>();
        private readonly RealmObject _owner;

        public RealmList(RealmObject owner)
        {
            _owner = owner;
        }

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => _items[index];
            set => _items[index] = Manage(value, true);
        }

        private T Manage(T item, bool update)
        {
            if (item is RealmObject obj && _owner.Row != null)
            {
                _owner.Row.Store.Add(_owner.OwnerRealm, obj, update);
            }
            return item;
        }

        public void Add(T item) => _items.Add(Manage(item, true));

        public void Insert(int index, T item) => _items.Insert(index, Manage(item, true));

        public bool Remove(T item) => _items.Remove(item);

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public void Clear() => _items.Clear();

        public bool Contains(T item) => _items.Contains(item);

        public int IndexOf(T item) => _items.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        void IRealmList.AddCore(object item, bool update) => _items.Add(Manage((T)item, update));

        void IRealmList.ClearCore() => _items.Clear();

        void IRealmList.RemoveRows(HashSet<RealmRow> rows)
        {
            _items.RemoveAll(i => i is RealmObject obj && obj.Row != null && rows.Contains(obj.Row));
        }
    }
}
