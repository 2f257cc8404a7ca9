// Stand-in for Realm .NET (package Realm): the in-memory content of one realm file, shared by
// every Realm instance opened on that path in the process, and saved to the file on each commit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Realms.Exceptions;

namespace Realms
{
    internal sealed class RealmStore
    {
        private static readonly object NullKey = new object();

        private readonly Dictionary<Type, List<RealmRow>> _rows = new Dictionary<Type, List<RealmRow>>();
        private readonly Dictionary<Type, Dictionary<object, RealmRow>> _keys = new Dictionary<Type, Dictionary<object, RealmRow>>();
        private readonly RealmConfiguration _config;
        private byte[] _saved;
        private RealmRow[] _savedRows = Array.Empty<RealmRow>();

        public RealmStore(RealmConfiguration config)
        {
            _config = config;
            Path = config.DatabasePath;
        }

        public string Path { get; }

        public object Sync { get; } = new object();

        public int Depth { get; set; }

        public int RefCount { get; set; }

        public void Open(Realm realm)
        {
            if (File.Exists(Path))
            {
                _saved = File.ReadAllBytes(Path);
                _savedRows = RealmFile.Read(_saved, this, realm, null);
            }
            else
            {
                Save();
            }
        }

        public Type ResolveType(string name)
        {
            var fullName = name.Split(',')[0].Trim();
            return _config.ObjectClasses?.FirstOrDefault(t => t.FullName == fullName)
                ?? Type.GetType(name, false)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName, false)).FirstOrDefault(t => t != null);
        }

        public void Register(RealmRow row)
        {
            if (!_rows.TryGetValue(row.Schema.Type, out var list))
            {
                _rows[row.Schema.Type] = list = new List<RealmRow>();
            }
            list.Add(row);
            if (row.Schema.PrimaryKey != null)
            {
                Index(row.Schema.Type)[RealmSchema.NormalizeKey(row.Schema.PrimaryKey.Get(row.Object)) ?? NullKey] = row;
            }
        }

        private Dictionary<object, RealmRow> Index(Type type)
        {
            if (!_keys.TryGetValue(type, out var index))
            {
                _keys[type] = index = new Dictionary<object, RealmRow>();
            }
            return index;
        }

        public RealmRow Find(Type type, object key)
        {
            lock (Sync)
            {
                return _keys.TryGetValue(type, out var index) && index.TryGetValue(RealmSchema.NormalizeKey(key) ?? NullKey, out var row) && !row.Removed ? row : null;
            }
        }

        public RealmObject[] Snapshot(Func<Type, bool> typeFilter)
        {
            lock (Sync)
            {
                return _rows.Where(p => typeFilter(p.Key)).SelectMany(p => p.Value).Select(r => r.Object).ToArray();
            }
        }

        /// <summary>
        /// Adds an unmanaged object and, through its links and lists, the unmanaged objects it
        /// refers to. An existing primary key throws unless <paramref name="update"/> is set, in which
        /// case the stored object takes the new values and <paramref name="obj"/> is bound to it.
        /// </summary>
        public RealmObject Add(Realm realm, RealmObject obj, bool update)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            lock (Sync)
            {
                if (obj.Row != null)
                {
                    if (obj.Row.Store != this)
                    {
                        // Realm throws RealmObjectManagedByAnotherRealmException in this case;
                        // this stub throws a plain InvalidOperationException instead.
                        throw new InvalidOperationException("The object is managed by another realm.");
                    }
                    if (obj.Row.Removed)
                    {
                        throw new InvalidOperationException("The object has been removed from the realm.");
                    }
                    return obj;
                }
                var schema = RealmSchema.Of(obj.GetType());
                RealmRow existing = null;
                if (schema.TryGetKey(obj, out var key))
                {
                    existing = Find(schema.Type, key);
                    if (existing != null && !update)
                    {
                        throw new RealmDuplicatePrimaryKeyValueException($"A {schema.Type.Name} with primary key '{key}' already exists.");
                    }
                }
                var row = existing ?? new RealmRow(this, schema, obj);
                obj.Row = row;
                obj.OwnerRealm = realm;
                if (existing == null)
                {
                    if (schema.PrimaryKey != null && schema.Helper != null)
                    {
                        row.Values[schema.PrimaryKey.Name] = key;
                    }
                    Register(row);
                }
                if (schema.Helper != null)
                {
                    schema.Helper.CopyToRealm(obj, update, false);
                    return obj;
                }
                var target = row.Object;
                foreach (var prop in schema.Props)
                {
                    if (prop.Kind == PropKind.List && prop.Field != null)
                    {
                        var items = ((System.Collections.IEnumerable)prop.Field.GetValue(obj))?.Cast<object>().ToArray() ?? new object[0];
                        var list = existing != null ? (IRealmList)prop.Field.GetValue(target) : prop.NewList(target);
                        prop.Field.SetValue(obj, list);
                        list.ClearCore();
                        foreach (var item in items)
                        {
                            list.AddCore(item, update);
                        }
                    }
                    else if (prop.Kind != PropKind.List)
                    {
                        var value = prop.Get(obj);
                        if (value is RealmObject link)
                        {
                            Add(realm, link, update);
                        }
                        if (existing != null)
                        {
                            prop.Set(target, value);
                        }
                    }
                }
                return obj;
            }
        }

        public void Remove(IEnumerable<RealmRow> rows)
        {
            lock (Sync)
            {
                var set = new HashSet<RealmRow>(rows.Where(r => !r.Removed));
                foreach (var row in set)
                {
                    row.Removed = true;
                }
                foreach (var type in set.Select(r => r.Schema.Type).Distinct())
                {
                    _rows[type].RemoveAll(set.Contains);
                    if (_keys.TryGetValue(type, out var index))
                    {
                        foreach (var entry in index.Where(e => set.Contains(e.Value)).ToArray())
                        {
                            index.Remove(entry.Key);
                        }
                    }
                }
                // Lists drop the removed objects, links to them become null.
                foreach (var row in _rows.Values.SelectMany(l => l))
                {
                    foreach (var prop in row.Schema.Props)
                    {
                        if (prop.Kind == PropKind.List && prop.ElementIsObject)
                        {
                            (prop.Get(row.Object) as IRealmList)?.RemoveRows(set);
                        }
                        else if (prop.Kind == PropKind.Link && prop.Get(row.Object) is RealmObject link && link.Row != null && set.Contains(link.Row))
                        {
                            prop.Set(row.Object, null);
                        }
                    }
                }
            }
        }

        public IEnumerable<RealmRow> Rows(Func<Type, bool> typeFilter)
        {
            lock (Sync)
            {
                return _rows.Where(p => typeFilter(p.Key)).SelectMany(p => p.Value).ToArray();
            }
        }

        /// <summary>
        /// Ends a transaction: adds the unmanaged objects that plain entities were linked to (an
        /// object of another realm throws, and the transaction is rolled back), renews the key
        /// index (keys may have been changed) and saves the file.
        /// </summary>
        public void Commit(Realm realm)
        {
            // Auto-property links of plain entities are not intercepted when assigned, so an
            // unmanaged object linked that way is added only here at commit, whereas Realm adds it
            // as soon as it is assigned to a managed object.
            foreach (var row in Rows(t => true))
            {
                foreach (var prop in row.Schema.Props.Where(p => p.Kind == PropKind.Link && p.Field != null))
                {
                    if (prop.Get(row.Object) is RealmObject link && (link.Row == null || link.Row.Store != this))
                    {
                        Add(realm, link, true);
                    }
                }
            }
            // The index is rebuilt from the current key values because this stub lets a managed
            // object's primary key be changed, whereas Realm throws when a managed object's
            // primary key is set to a different value.
            RebuildIndex();
            Save();
        }

        public void RebuildIndex()
        {
            _keys.Clear();
            foreach (var row in Rows(t => RealmSchema.Of(t).PrimaryKey != null))
            {
                Index(row.Schema.Type)[RealmSchema.NormalizeKey(row.Schema.PrimaryKey.Get(row.Object)) ?? NullKey] = row;
            }
        }

        /// <summary>Undoes a failed transaction: back to the content of the last save.</summary>
        public void Rollback(Realm realm)
        {
            var saved = new HashSet<RealmRow>(_savedRows.Where(r => r != null));
            foreach (var row in _rows.Values.SelectMany(l => l).Where(r => !saved.Contains(r)))
            {
                row.Object.Row = null;
                row.Object.OwnerRealm = null;
            }
            _rows.Clear();
            _keys.Clear();
            if (_saved != null)
            {
                RealmFile.Read(_saved, this, realm, _savedRows);
            }
        }

        /// <summary>
        /// Unlike Realm, which writes changes into its file incrementally, this stub rewrites the
        /// whole content on every save, through a temporary file that is then moved over the realm
        /// file.
        /// </summary>
        private void Save()
        {
            var rows = _rows.Values.SelectMany(l => l).ToArray();
            var data = RealmFile.Write(rows, _config.SchemaVersion);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            var temp = Path + ".tmp";
            File.WriteAllBytes(temp, data);
            File.Move(temp, Path, true);
            _saved = data;
            _savedRows = rows;
        }
    }
}
