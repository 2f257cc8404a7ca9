// Stand-in for Realm .NET (package Realm): what of an entity class is stored, found by reflection
// (Realm's weaver does this at build time).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Realms.Weaving;

namespace Realms
{
    internal enum PropKind
    {
        Scalar,
        Link,
        List
    }

    /// <summary>
    /// A stored property: an auto-property (any access, not [Ignored]) or a [WovenProperty].
    /// Auto-properties are written through their backing field, woven ones through their setter.
    /// </summary>
    internal sealed class PropMeta
    {
        public PropertyInfo Property;
        public FieldInfo Field;
        public PropKind Kind;
        public Type ElementType;

        public string Name => Property.Name;

        public bool ElementIsObject => typeof(RealmObject).IsAssignableFrom(ElementType);

        public object Get(RealmObject obj) => Property.GetValue(obj);

        public void Set(RealmObject obj, object value)
        {
            if (Field != null)
            {
                Field.SetValue(obj, value);
            }
            else
            {
                Property.SetValue(obj, value);
            }
        }

        public IRealmList NewList(RealmObject owner)
        {
            return (IRealmList)Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(ElementType), owner);
        }
    }

    internal sealed class RealmSchema
    {
        private static readonly ConcurrentDictionary<Type, RealmSchema> _cache = new ConcurrentDictionary<Type, RealmSchema>();

        private RealmSchema(Type type)
        {
            Type = type;
            var helperType = type.GetCustomAttribute<WovenAttribute>(false)?.HelperType;
            if (helperType == null || !typeof(IRealmObjectHelper).IsAssignableFrom(helperType))
            {
                helperType = type.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(t => typeof(IRealmObjectHelper).IsAssignableFrom(t));
            }
            if (helperType != null)
            {
                Helper = (IRealmObjectHelper)Activator.CreateInstance(helperType, true);
            }

            var names = new HashSet<string>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(RealmObject); t = t.BaseType)
            {
                foreach (var prop in t.GetProperties(flags))
                {
                    if (prop.GetIndexParameters().Length > 0 || prop.IsDefined(typeof(IgnoredAttribute)) || !names.Add(prop.Name))
                    {
                        continue;
                    }
                    var field = t.GetField("<" + prop.Name + ">k__BackingField", flags);
                    if (field == null && !prop.IsDefined(typeof(WovenPropertyAttribute)))
                    {
                        continue;
                    }
                    var meta = new PropMeta { Property = prop, Field = field };
                    var pt = prop.PropertyType;
                    if (typeof(RealmObject).IsAssignableFrom(pt))
                    {
                        meta.Kind = PropKind.Link;
                    }
                    else if (pt.IsGenericType && pt.GetGenericTypeDefinition() == typeof(IList<>))
                    {
                        meta.Kind = PropKind.List;
                        meta.ElementType = pt.GetGenericArguments()[0];
                    }
                    else if (RealmFile.IsScalar(pt))
                    {
                        meta.Kind = PropKind.Scalar;
                    }
                    else
                    {
                        // A property that is no link, no list and no scalar known to RealmFile is
                        // skipped here without error, whereas Realm's weaver reports an error for
                        // an auto-property of a type Realm cannot store.
                        continue;
                    }
                    Props.Add(meta);
                    if (prop.IsDefined(typeof(PrimaryKeyAttribute)))
                    {
                        // A second [PrimaryKey] property in the hierarchy replaces the first here,
                        // whereas Realm rejects a class with more than one primary key.
                        PrimaryKey = meta;
                    }
                }
            }
        }

        public Type Type { get; }

        /// <summary>Set for woven entities: their values are copied in by the helper's CopyToRealm.</summary>
        public IRealmObjectHelper Helper { get; }

        public PropMeta PrimaryKey { get; }

        public List<PropMeta> Props { get; } = new List<PropMeta>();

        public static RealmSchema Of(Type type) => _cache.GetOrAdd(type, t => new RealmSchema(t));

        public void FillLists(RealmObject obj)
        {
            foreach (var prop in Props)
            {
                if (prop.Kind == PropKind.List && prop.Field != null && prop.Field.GetValue(obj) == null)
                {
                    prop.Field.SetValue(obj, Activator.CreateInstance(typeof(List<>).MakeGenericType(prop.ElementType)));
                }
            }
        }

        /// <summary>The key as used by the index: null, a string or a long.</summary>
        public bool TryGetKey(RealmObject obj, out object key)
        {
            key = null;
            if (PrimaryKey == null)
            {
                return false;
            }
            if (Helper != null)
            {
                if (!Helper.TryGetPrimaryKeyValue(obj, out key))
                {
                    return false;
                }
            }
            else
            {
                key = PrimaryKey.Get(obj);
            }
            key = NormalizeKey(key);
            return true;
        }

        public static object NormalizeKey(object key)
        {
            return key == null || key is string ? key : (object)Convert.ToInt64(key);
        }
    }
}
