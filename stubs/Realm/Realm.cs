// Stand-in for Realm .NET (package Realm): the Realm class, an open realm file.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Realms
{
    /// <summary>
    /// An open realm. All instances opened on one path in a process share one content; it is read
    /// from the file at <see cref="RealmConfiguration.DatabasePath"/> on the first open and saved
    /// there whenever a write transaction commits. A failed transaction is rolled back to the last
    /// saved content. Changes made outside a transaction are allowed and saved with the next commit.
    /// </summary>
    public class Realm : IDisposable
    {
        private static readonly Dictionary<string, RealmStore> _stores = new Dictionary<string, RealmStore>();
        private readonly RealmStore _store;
        private bool _disposed;

        private Realm(RealmStore store)
        {
            _store = store;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            lock (_stores)
            {
                var isNew = !_stores.TryGetValue(config.DatabasePath, out var store);
                if (isNew)
                {
                    store = new RealmStore(config);
                }
                var realm = new Realm(store);
                if (isNew)
                {
                    store.Open(realm);
                    _stores[config.DatabasePath] = store;
                }
                store.RefCount++;
                return realm;
            }
        }

        public void Write(Action action)
        {
            lock (_store.Sync)
            {
                _store.Depth++;
                var committed = false;
                try
                {
                    action();
                    if (_store.Depth == 1)
                    {
                        _store.Commit(this);
                    }
                    committed = true;
                }
                finally
                {
                    if (--_store.Depth == 0 && !committed)
                    {
                        _store.Rollback(this);
                    }
                }
            }
        }

        /// <summary>Runs the transaction at once on the calling thread.</summary>
        public Task WriteAsync(Action<Realm> action)
        {
            try
            {
                Write(() => action(this));
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        private void InTransaction(Action action)
        {
            if (_store.Depth > 0)
            {
                action();
            }
            else
            {
                Write(action);
            }
        }

        public T Add<T>(T obj, bool update = false) where T : RealmObject
        {
            InTransaction(() => _store.Add(this, obj, update));
            return obj;
        }

        public void Remove(RealmObject obj)
        {
            if (obj?.Row == null || obj.Row.Store != _store)
            {
                throw new ArgumentException("The object is not managed by this realm.", nameof(obj));
            }
            InTransaction(() => _store.Remove(new[] { obj.Row }));
        }

        public void RemoveAll<T>() where T : RealmObject
        {
            InTransaction(() => _store.Remove(_store.Rows(t => t == typeof(T))));
        }

        public void RemoveAll()
        {
            InTransaction(() => _store.Remove(_store.Rows(t => true)));
        }

        /// <summary>Live: every enumeration reads the objects stored at that moment.</summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            return new EnumerableQuery<T>(new Live<T>(() => _store.Snapshot(t => t == typeof(T))));
        }

        /// <summary>Objects of the class with that (short) name, as dynamic.</summary>
        public IQueryable<dynamic> All(string className)
        {
            return new EnumerableQuery<object>(new Live<object>(() => _store.Snapshot(t => t.Name == className)));
        }

        public T Find<T>(string primaryKey) where T : RealmObject
        {
            return (T)_store.Find(typeof(T), primaryKey)?.Object;
        }

        public T Find<T>(long? primaryKey) where T : RealmObject
        {
            return (T)_store.Find(typeof(T), primaryKey)?.Object;
        }

        /// <summary>When the last instance on a path is disposed, the next open reads the file again.</summary>
        public void Dispose()
        {
            lock (_stores)
            {
                if (!_disposed && --_store.RefCount == 0)
                {
                    _stores.Remove(_store.Path);
                }
                _disposed = true;
            }
        }

        private sealed class Live<T> : IEnumerable<T>
        {
            private readonly Func<RealmObject[]> _snapshot;

            public Live(Func<RealmObject[]> snapshot)
            {
                _snapshot = snapshot;
            }

            public IEnumerator<T> GetEnumerator() => _snapshot().Cast<T>().GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
