// Stand-in for the SqlCipher4Unity3D plug-in (sqlite-net over SQLCipher): SQLiteConnection and TableQuery<T> in
// namespace SqlCipher4Unity3D, and the [PrimaryKey] attribute in namespace SQLite.Attribute, over Microsoft.Data.Sqlite.
// THE KEY IS NOT APPLIED: no SQLCipher provider is served here, so the database file is plain, unencrypted SQLite.
// Mapping, as the table classes are written: one table per class, named as the class; one column per public
// read/write property, named as the property (string TEXT; int, long, bool INTEGER; float, double REAL; DateTime
// INTEGER ticks; byte[] BLOB); the [PrimaryKey] property is the primary key (NOT NULL). A class without one has no key:
// InsertOrReplace then always adds a row, and Delete(obj) throws.
// Table<T>() reads the rows when it is enumerated; Where filters them in memory (LINQ to objects).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace SQLite.Attribute
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : System.Attribute
    {
    }
}

namespace SqlCipher4Unity3D
{
    public class SQLiteConnection
    {
        private readonly SqliteConnection connection;
        private readonly Dictionary<Type, TableMap> maps = new Dictionary<Type, TableMap>();

        public SQLiteConnection(string databasePath, string password)
        {
            // password: see the top of the file; it is accepted and not used.
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Mode = SqliteOpenMode.ReadWriteCreate,
                Pooling = false
            };
            connection = new SqliteConnection(builder.ToString());
            connection.Open();
        }

        public void CreateTable<T>()
        {
            TableMap map = Map(typeof(T));
            lock (connection)
            {
                string columns = string.Join(", ", map.Columns.Select(c =>
                    Quote(c.Name) + " " + c.SqlType + (c == map.PrimaryKey ? " PRIMARY KEY NOT NULL" : "")));
                Execute("CREATE TABLE IF NOT EXISTS " + Quote(map.TableName) + " (" + columns + ")");

                var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SqliteCommand info = connection.CreateCommand())
                {
                    info.CommandText = "PRAGMA table_info(" + Quote(map.TableName) + ")";
                    using (SqliteDataReader reader = info.ExecuteReader())
                        while (reader.Read())
                            existing.Add(reader.GetString(1));
                }
                foreach (Column column in map.Columns)
                    if (!existing.Contains(column.Name))
                        Execute("ALTER TABLE " + Quote(map.TableName) + " ADD COLUMN " + Quote(column.Name) + " " + column.SqlType);
            }
        }

        public int Insert(object obj)
        {
            return InsertRow(obj, "INSERT");
        }

        public int InsertOrReplace(object obj)
        {
            return InsertRow(obj, "INSERT OR REPLACE");
        }

        private int InsertRow(object obj, string verb)
        {
            // A null object throws ArgumentNullException here, whereas sqlite-net's Insert and
            // InsertOrReplace return 0 and write nothing.
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));
            TableMap map = Map(obj.GetType());
            lock (connection)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    var names = new List<string>();
                    var parameters = new List<string>();
                    for (int i = 0; i < map.Columns.Count; i++)
                    {
                        names.Add(Quote(map.Columns[i].Name));
                        parameters.Add("@p" + i);
                        command.Parameters.AddWithValue("@p" + i, map.Columns[i].Read(obj));
                    }
                    command.CommandText = verb + " INTO " + Quote(map.TableName) + " (" + string.Join(", ", names) +
                        ") VALUES (" + string.Join(", ", parameters) + ")";
                    return command.ExecuteNonQuery();
                }
            }
        }

        public int Delete(object objectToDelete)
        {
            if (objectToDelete == null)
                throw new ArgumentNullException(nameof(objectToDelete));
            TableMap map = Map(objectToDelete.GetType());
            if (map.PrimaryKey == null)
                throw new NotSupportedException("Cannot delete " + map.TableName + ": it has no primary key");
            lock (connection)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "DELETE FROM " + Quote(map.TableName) + " WHERE " + Quote(map.PrimaryKey.Name) + " = @pk";
                    command.Parameters.AddWithValue("@pk", map.PrimaryKey.Read(objectToDelete));
                    return command.ExecuteNonQuery();
                }
            }
        }

        public int DeleteAll<T>()
        {
            TableMap map = Map(typeof(T));
            lock (connection)
                return Execute("DELETE FROM " + Quote(map.TableName));
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(this, new List<Func<T, bool>>());
        }

        // Reads the rows of T's table in order, under the connection's lock, until onRow returns false.
        internal void ReadRows<T>(Func<T, bool> onRow) where T : new()
        {
            TableMap map = Map(typeof(T));
            lock (connection)
            {
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM " + Quote(map.TableName);
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        var columns = new Column[reader.FieldCount];
                        for (int i = 0; i < reader.FieldCount; i++)
                            columns[i] = map.Columns.FirstOrDefault(c => string.Equals(c.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
                        while (reader.Read())
                        {
                            var row = new T();
                            for (int i = 0; i < columns.Length; i++)
                                if (columns[i] != null)
                                    columns[i].Write(row, reader.IsDBNull(i) ? null : reader.GetValue(i));
                            if (!onRow(row))
                                return;
                        }
                    }
                }
            }
        }

        private int Execute(string sql)
        {
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteNonQuery();
            }
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        private TableMap Map(Type type)
        {
            lock (maps)
            {
                if (!maps.TryGetValue(type, out TableMap map))
                {
                    map = new TableMap(type);
                    maps[type] = map;
                }
                return map;
            }
        }

        private class TableMap
        {
            public readonly string TableName;
            public readonly List<Column> Columns = new List<Column>();
            public readonly Column PrimaryKey;

            public TableMap(Type type)
            {
                TableName = type.Name;
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!property.CanRead || !property.CanWrite || property.GetSetMethod() == null || property.GetGetMethod() == null
                        || property.GetIndexParameters().Length > 0)
                        continue;
                    var column = new Column(property);
                    Columns.Add(column);
                    if (property.GetCustomAttribute<SQLite.Attribute.PrimaryKeyAttribute>() != null)
                        PrimaryKey = column;
                }
            }
        }

        private class Column
        {
            public readonly string Name;
            public readonly string SqlType;
            private readonly PropertyInfo property;
            private readonly Type type; // the property's type, without Nullable<>

            public Column(PropertyInfo property)
            {
                this.property = property;
                Name = property.Name;
                type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Only the types named in these branches map to a column in this stub, and any
                // other property type throws NotSupportedException when the class is first mapped;
                // sqlite-net also maps enums (as INTEGER), Guid, decimal and the smaller integer
                // types.
                if (type == typeof(string))
                    SqlType = "TEXT";
                else if (type == typeof(int) || type == typeof(long) || type == typeof(bool) || type == typeof(DateTime))
                    SqlType = "INTEGER";
                else if (type == typeof(float) || type == typeof(double))
                    SqlType = "REAL";
                else if (type == typeof(byte[]))
                    SqlType = "BLOB";
                else
                    throw new NotSupportedException("Column type " + property.PropertyType.Name + " of " +
                        property.DeclaringType.Name + "." + property.Name + " is not supported");
            }

            // The property's value as a database value.
            public object Read(object obj)
            {
                object value = property.GetValue(obj);
                if (value == null)
                    return DBNull.Value;
                if (value is bool b)
                    return b ? 1L : 0L;
                if (value is DateTime d)
                    return d.Ticks;
                return value;
            }

            // Sets the property from a database value (null for NULL: value types keep their default).
            public void Write(object obj, object value)
            {
                if (value == null)
                {
                    if (!property.PropertyType.IsValueType || Nullable.GetUnderlyingType(property.PropertyType) != null)
                        property.SetValue(obj, null);
                    return;
                }
                object converted;
                if (type == typeof(byte[]))
                    converted = value as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
                else if (type == typeof(string))
                    converted = value is byte[] bytes ? System.Text.Encoding.UTF8.GetString(bytes) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
                else if (type == typeof(bool))
                    converted = Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture) != 0;
                else if (type == typeof(DateTime))
                    converted = new DateTime(Convert.ToInt64(value, System.Globalization.CultureInfo.InvariantCulture));
                else
                    converted = Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                property.SetValue(obj, converted);
            }
        }
    }

    public class TableQuery<T> : IEnumerable<T> where T : new()
    {
        private readonly SQLiteConnection connection;
        private readonly List<Func<T, bool>> predicates;

        internal TableQuery(SQLiteConnection connection, List<Func<T, bool>> predicates)
        {
            this.connection = connection;
            this.predicates = predicates;
        }

        public TableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            var next = new List<Func<T, bool>>(predicates);
            // Any C# predicate works here because it runs on each row after the read, whereas
            // sqlite-net turns the expression into SQL and throws NotSupportedException for a call
            // it cannot translate.
            next.Add(predExpr.Compile());
            return new TableQuery<T>(connection, next);
        }

        public T FirstOrDefault()
        {
            T found = default(T);
            connection.ReadRows<T>(row =>
            {
                if (!Matches(row))
                    return true;
                found = row;
                return false;
            });
            return found;
        }

        // The matching rows are read in full before the caller's loop runs, so the loop may write to the database.
        public IEnumerator<T> GetEnumerator()
        {
            var rows = new List<T>();
            connection.ReadRows<T>(row =>
            {
                if (Matches(row))
                    rows.Add(row);
                return true;
            });
            return rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private bool Matches(T row)
        {
            foreach (Func<T, bool> predicate in predicates)
                if (!predicate(row))
                    return false;
            return true;
        }
    }
}
