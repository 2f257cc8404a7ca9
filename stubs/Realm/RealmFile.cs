// Stand-in for Realm .NET (package Realm): the file format of a realm. It is JSON:
// { "schemaVersion": n, "objects": [ { "type": "Full.Type.Name, Assembly", "values": { ... } } ] }
// An object's id is its index in "objects"; a link is stored as that id (or null), a list of
// objects as an array of ids, a list of values as an array of values. Integers, enums and
// RealmInteger are numbers, decimal and double numbers (non-finite doubles as strings),
// DateTimeOffset/DateTime round-trip ("o") strings, Guid strings, byte[] base64.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Realms
{
    /// <summary>
    /// Realm saves its own binary file format; this stub writes and reads JSON instead, so neither
    /// can open a file the other wrote.
    /// </summary>
    internal static class RealmFile
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool IsScalar(Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            // DateTime counts as storable here, though Realm rejects DateTime properties and takes
            // only DateTimeOffset.
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTimeOffset)
                || t == typeof(DateTime) || t == typeof(Guid) || t == typeof(byte[])
                || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RealmInteger<>));
        }

        public static byte[] Write(IReadOnlyList<RealmRow> rows, ulong schemaVersion)
        {
            var ids = new Dictionary<RealmRow, int>();
            for (var i = 0; i < rows.Count; i++)
            {
                ids[rows[i]] = i;
            }
            using (var stream = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(stream))
                {
                    w.WriteStartObject();
                    w.WriteNumber("schemaVersion", schemaVersion);
                    w.WriteStartArray("objects");
                    foreach (var row in rows)
                    {
                        w.WriteStartObject();
                        w.WriteString("type", row.Schema.Type.FullName + ", " + row.Schema.Type.Assembly.GetName().Name);
                        w.WriteStartObject("values");
                        foreach (var prop in row.Schema.Props)
                        {
                            w.WritePropertyName(prop.Name);
                            // Woven values are read as stored; the getter only for defaults.
                            var value = row.Schema.Helper != null && row.Values.TryGetValue(prop.Name, out var stored) ? stored : prop.Get(row.Object);
                            if (prop.Kind == PropKind.List)
                            {
                                w.WriteStartArray();
                                foreach (var item in (IEnumerable)value ?? Array.Empty<object>())
                                {
                                    if (!prop.ElementIsObject)
                                    {
                                        WriteScalar(w, item);
                                    }
                                    else if (item is RealmObject o && o.Row != null && ids.TryGetValue(o.Row, out var itemId))
                                    {
                                        w.WriteNumberValue(itemId);
                                    }
                                }
                                w.WriteEndArray();
                            }
                            else if (prop.Kind == PropKind.Link)
                            {
                                if (value is RealmObject o && o.Row != null && ids.TryGetValue(o.Row, out var id))
                                {
                                    w.WriteNumberValue(id);
                                }
                                else
                                {
                                    w.WriteNullValue();
                                }
                            }
                            else
                            {
                                WriteScalar(w, value);
                            }
                        }
                        w.WriteEndObject();
                        w.WriteEndObject();
                    }
                    w.WriteEndArray();
                    w.WriteEndObject();
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Applies a saved file to the store. With <paramref name="existing"/> (a rollback) the rows
        /// that were saved get their saved values back, keeping their objects; otherwise new objects
        /// are created. Returns the rows in file order (null where a type is unknown).
        /// </summary>
        public static RealmRow[] Read(byte[] data, RealmStore store, Realm realm, RealmRow[] existing)
        {
            using (var doc = JsonDocument.Parse(data))
            {
                var objects = doc.RootElement.GetProperty("objects").EnumerateArray().ToArray();
                var rows = existing ?? new RealmRow[objects.Length];
                if (existing == null)
                {
                    for (var i = 0; i < objects.Length; i++)
                    {
                        var type = store.ResolveType(objects[i].GetProperty("type").GetString());
                        if (type == null)
                        {
                            continue;
                        }
                        var schema = RealmSchema.Of(type);
                        var obj = schema.Helper?.CreateInstance() ?? (RealmObject)Activator.CreateInstance(type, true);
                        rows[i] = new RealmRow(store, schema, obj);
                    }
                }
                foreach (var row in rows.Where(r => r != null))
                {
                    row.Removed = false;
                    row.Object.Row = row;
                    row.Object.OwnerRealm = row.Object.OwnerRealm ?? realm;
                    if (existing == null)
                    {
                        foreach (var prop in row.Schema.Props.Where(p => p.Kind == PropKind.List && p.Field != null))
                        {
                            prop.Field.SetValue(row.Object, prop.NewList(row.Object));
                        }
                    }
                    store.Register(row);
                }
                for (var i = 0; i < rows.Length; i++)
                {
                    if (rows[i] == null)
                    {
                        continue;
                    }
                    var values = objects[i].GetProperty("values");
                    foreach (var prop in rows[i].Schema.Props)
                    {
                        if (!values.TryGetProperty(prop.Name, out var el))
                        {
                            continue;
                        }
                        if (prop.Kind == PropKind.List)
                        {
                            var list = (IRealmList)prop.Get(rows[i].Object);
                            list.ClearCore();
                            foreach (var item in el.EnumerateArray())
                            {
                                var value = prop.ElementIsObject ? Link(item, rows) : ReadScalar(item, prop.ElementType);
                                if (value != null || !prop.ElementIsObject)
                                {
                                    list.AddCore(value, true);
                                }
                            }
                        }
                        else
                        {
                            prop.Set(rows[i].Object, prop.Kind == PropKind.Link ? Link(el, rows) : ReadScalar(el, prop.Property.PropertyType));
                        }
                    }
                }
                store.RebuildIndex();
                return rows;
            }
        }

        private static RealmObject Link(JsonElement el, RealmRow[] rows)
        {
            return el.ValueKind == JsonValueKind.Number && el.GetInt32() < rows.Length ? rows[el.GetInt32()]?.Object : null;
        }

        private static void WriteScalar(Utf8JsonWriter w, object value)
        {
            switch (value)
            {
                case null:
                    w.WriteNullValue();
                    break;
                case string s:
                    w.WriteStringValue(s);
                    break;
                case bool b:
                    w.WriteBooleanValue(b);
                    break;
                case char c:
                    w.WriteStringValue(c.ToString());
                    break;
                case DateTimeOffset dto:
                    // The "o" format keeps the offset, so a value comes back with the offset it
                    // was saved with, while Realm keeps only the UTC instant and returns it with a
                    // zero offset.
                    w.WriteStringValue(dto.ToString("o", Inv));
                    break;
                case DateTime dt:
                    w.WriteStringValue(dt.ToString("o", Inv));
                    break;
                case Guid g:
                    w.WriteStringValue(g.ToString());
                    break;
                case byte[] bytes:
                    w.WriteBase64StringValue(bytes);
                    break;
                case decimal m:
                    w.WriteNumberValue(m);
                    break;
                case double d when double.IsFinite(d):
                    w.WriteNumberValue(d);
                    break;
                case float f when float.IsFinite(f):
                    w.WriteNumberValue(f);
                    break;
                case double _:
                case float _:
                    w.WriteStringValue(((IConvertible)value).ToString(Inv));
                    break;
                case IRealmInteger ri:
                    w.WriteNumberValue(ri.ToInt64());
                    break;
                case ulong ul:
                    w.WriteNumberValue(ul);
                    break;
                case long l:
                    w.WriteNumberValue(l);
                    break;
                default:
                    w.WriteNumberValue(Convert.ToInt64(value, Inv));
                    break;
            }
        }

        private static object ReadScalar(JsonElement el, Type type)
        {
            var t = Nullable.GetUnderlyingType(type) ?? type;
            if (el.ValueKind == JsonValueKind.Null)
            {
                return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            }
            if (t == typeof(string))
            {
                return el.GetString();
            }
            if (t == typeof(bool))
            {
                return el.GetBoolean();
            }
            if (t == typeof(char))
            {
                return el.GetString()[0];
            }
            if (t == typeof(DateTimeOffset))
            {
                return DateTimeOffset.Parse(el.GetString(), Inv, DateTimeStyles.RoundtripKind);
            }
            if (t == typeof(DateTime))
            {
                return DateTime.Parse(el.GetString(), Inv, DateTimeStyles.RoundtripKind);
            }
            if (t == typeof(Guid))
            {
                return Guid.Parse(el.GetString());
            }
            if (t == typeof(byte[]))
            {
                return el.GetBytesFromBase64();
            }
            if (t == typeof(decimal))
            {
                return el.GetDecimal();
            }
            if (t == typeof(double) || t == typeof(float))
            {
                var d = el.ValueKind == JsonValueKind.String ? double.Parse(el.GetString(), Inv) : el.GetDouble();
                return t == typeof(float) ? (object)(float)d : d;
            }
            if (t == typeof(ulong))
            {
                return el.GetUInt64();
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, el.GetInt64());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RealmInteger<>))
            {
                return t.GetMethod("FromInt64", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, new object[] { el.GetInt64() });
            }
            return Convert.ChangeType(el.GetInt64(), t, Inv);
        }
    }
}
