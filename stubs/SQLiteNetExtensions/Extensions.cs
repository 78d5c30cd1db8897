// Stand-in for SQLiteNetExtensions' WithChildren calls: reads and writes the relationship
// properties marked in Attributes.cs through plain sqlite-net queries (values as parameters).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = conn.Table<T>();
            if (filter != null) query = query.Where(filter);
            var list = query.ToList();
            var cache = new Dictionary<string, object>();
            foreach (var item in list) Relations.Load(conn, item, recursive, cache);
            return list;
        }

        public static T GetWithChildren<T>(this SQLiteConnection conn, object id, bool recursive = false) where T : new()
        {
            T item = conn.Get<T>(id);
            Relations.Load(conn, item, recursive, new Dictionary<string, object>());
            return item;
        }

        public static T FindWithChildren<T>(this SQLiteConnection conn, object id, bool recursive = false) where T : new()
        {
            T item = conn.Find<T>(id);
            if (item != null) Relations.Load(conn, item, recursive, new Dictionary<string, object>());
            return item;
        }
    }

    public static class WriteOperations
    {
        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            conn.RunInTransaction(() => Relations.Write(conn, element, recursive, true, new HashSet<object>()));
        }

        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.RunInTransaction(() => Relations.Write(conn, element, false, false, new HashSet<object>()));
        }
    }

    internal static class Relations
    {
        static IEnumerable<(PropertyInfo Prop, RelationshipAttribute Attr)> Of(Type type)
        {
            foreach (var p in type.GetProperties())
            {
                var a = p.GetCustomAttribute<RelationshipAttribute>(true);
                if (a != null) yield return (p, a);
            }
        }

        static Type ElementType(PropertyInfo p) =>
            p.PropertyType.IsGenericType ? p.PropertyType.GetGenericArguments()[0] : p.PropertyType.GetElementType() ?? p.PropertyType;

        // The property of 'owner' holding the key of a 'target' row: named, or the one marked ForeignKey(target).
        static PropertyInfo ForeignKey(Type owner, Type target, string name) =>
            name != null ? owner.GetProperty(name)
            : owner.GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType == target);

        static string Col(TableMapping map, PropertyInfo p) => map.FindColumnWithPropertyName(p.Name).Name;

        static object Pk(SQLiteConnection conn, object obj) => conn.GetMapping(obj.GetType()).PK.GetValue(obj);

        static bool IsEmpty(object key) => key == null || key.Equals(0) || key.Equals("");

        static List<object> Where(SQLiteConnection conn, Type type, PropertyInfo column, object value)
        {
            var map = conn.GetMapping(type);
            return conn.Query(map, "SELECT * FROM \"" + map.TableName + "\" WHERE \"" + Col(map, column) + "\" = ?", value);
        }

        static object Cached(SQLiteConnection conn, Type type, object row, bool recursive, bool cascade, Dictionary<string, object> cache)
        {
            if (row == null) return null;
            string key = type.FullName + "#" + Pk(conn, row);
            if (cache.TryGetValue(key, out var known)) return known;
            cache[key] = row;
            if (recursive && cascade) Load(conn, row, true, cache);
            return row;
        }

        public static void Load(SQLiteConnection conn, object obj, bool recursive, Dictionary<string, object> cache)
        {
            Type type = obj.GetType();
            cache[type.FullName + "#" + Pk(conn, obj)] = obj;
            foreach (var (p, a) in Of(type))
            {
                bool cascade = (a.CascadeOperations & CascadeOperation.CascadeRead) != 0;
                Type target = ElementType(p);
                var targetMap = conn.GetMapping(target);
                if (a is OneToOneAttribute || a is ManyToOneAttribute)
                {
                    var fk = ForeignKey(type, target, a.ForeignKey);
                    object row = null;
                    if (fk != null)
                    {
                        object key = fk.GetValue(obj);
                        if (!IsEmpty(key)) row = conn.Find(key, targetMap);
                    }
                    else
                    {
                        var inverse = ForeignKey(target, type, null);
                        if (inverse != null) row = Where(conn, target, inverse, Pk(conn, obj)).FirstOrDefault();
                    }
                    p.SetValue(obj, Cached(conn, target, row, recursive, cascade, cache));
                }
                else
                {
                    IEnumerable<object> rows;
                    if (a is ManyToManyAttribute mm)
                    {
                        var mine = ForeignKey(mm.IntermediateType, type, null);
                        var other = ForeignKey(mm.IntermediateType, target, null);
                        rows = Where(conn, mm.IntermediateType, mine, Pk(conn, obj))
                            .Select(link => conn.Find(other.GetValue(link), targetMap)).Where(r => r != null).ToList();
                    }
                    else rows = Where(conn, target, ForeignKey(target, type, a.ForeignKey), Pk(conn, obj));
                    // The collection built here is always a List of the element type, so only
                    // properties a List can be assigned to get filled; the library also fills
                    // properties declared as arrays.
                    var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(target));
                    foreach (var r in rows) list.Add(Cached(conn, target, r, recursive, cascade, cache));
                    p.SetValue(obj, list);
                }
            }
        }

        public static void Write(SQLiteConnection conn, object obj, bool recursive, bool replace, HashSet<object> done)
        {
            if (obj == null || !done.Add(obj)) return;
            Type type = obj.GetType();
            var rels = Of(type).ToList();
            // Rows this one points at come first, so their keys are known.
            foreach (var (p, a) in rels.Where(r => r.Attr is OneToOneAttribute || r.Attr is ManyToOneAttribute))
            {
                object child = p.GetValue(obj);
                var fk = ForeignKey(type, p.PropertyType, a.ForeignKey);
                if (child == null || fk == null) continue;
                if (recursive && (a.CascadeOperations & CascadeOperation.CascadeInsert) != 0) Write(conn, child, true, true, done);
                fk.SetValue(obj, Pk(conn, child));
            }
            if (replace) conn.InsertOrReplace(obj); else conn.Update(obj);
            object pk = Pk(conn, obj);
            foreach (var (p, a) in rels)
            {
                bool cascade = recursive && (a.CascadeOperations & CascadeOperation.CascadeInsert) != 0;
                Type target = ElementType(p);
                object value = p.GetValue(obj);
                if (value == null) continue;
                if (a is ManyToManyAttribute mm)
                {
                    var mine = ForeignKey(mm.IntermediateType, type, null);
                    var other = ForeignKey(mm.IntermediateType, target, null);
                    var map = conn.GetMapping(mm.IntermediateType);
                    conn.Execute("DELETE FROM \"" + map.TableName + "\" WHERE \"" + Col(map, mine) + "\" = ?", pk);
                    foreach (var child in (IEnumerable)value)
                    {
                        if (cascade) Write(conn, child, true, true, done);
                        var link = Activator.CreateInstance(mm.IntermediateType);
                        mine.SetValue(link, pk);
                        other.SetValue(link, Pk(conn, child));
                        conn.Insert(link);
                    }
                }
                else if (a is OneToManyAttribute || ForeignKey(type, target, a.ForeignKey) == null)
                {
                    var inverse = ForeignKey(target, type, a is OneToManyAttribute ? a.ForeignKey : null);
                    if (inverse == null) continue;
                    foreach (var child in value is IEnumerable e && !(value is string) ? e.Cast<object>() : new[] { value })
                    {
                        inverse.SetValue(child, pk);
                        // Without cascade, conn.Update rewrites every column of each child from
                        // the object in memory, and a child no longer in the collection keeps its
                        // old key. The library instead sets only the key column by SQL, and sets
                        // that key to null for children dropped from the collection.
                        if (cascade) Write(conn, child, true, true, done); else conn.Update(child);
                    }
                }
            }
        }
    }
}
