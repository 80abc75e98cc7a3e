/*
 * Maps a class to a SQLite table by reflection: the table is the class name, the columns are its
 * public read-write properties and the key is Id. Each operation opens its own connection from
 * IDbContext, builds SQL from property names and binds values as parameters; reads go back through
 * ReadRow.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Intuit.FenriVex.QBOWinClient.DAL.Repository
{
    public class Repository<T> : IRepository<T> where T : class, new()
    {
        private const string KeyName = "Id";

        /// <summary>
        /// Fixed per closed T, e.g. Repository&lt;Company&gt; works on table Company.
        /// </summary>
        private static readonly string TableName = typeof(T).Name;

        /// <summary>
        /// Computed once per T and shared; get-only or set-only properties are not columns.
        /// </summary>
        private static readonly PropertyInfo[] Columns =
            typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();

        /// <summary>
        /// Insert, Update and Delete rely on T having a public Id property.
        /// </summary>
        private static readonly PropertyInfo Key = typeof(T).GetProperty(KeyName);

        private readonly IDbContext context;

        public Repository(IDbContext context)
        {
            this.context = context;
        }

        public IList<T> Find(object criteria)
        {
            PropertyInfo[] filters = criteria.GetType().GetProperties();
            // E.g. new { UserName = u, RealmId = r } gives "UserName = @UserName AND RealmId =
            // @RealmId"; an object with no properties gives no WHERE and so every row.
            string where = string.Join(" AND ", filters.Select(p => p.Name + " = @" + p.Name));

            List<T> rows = new List<T>();
            using (SqliteConnection connection = context.OpenConnection())
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = "SELECT * FROM " + TableName + (filters.Length > 0 ? " WHERE " + where : "");
                foreach (PropertyInfo filter in filters)
                {
                    // A null value is bound as NULL, which "=" never matches, so that find returns
                    // no rows.
                    command.Parameters.AddWithValue("@" + filter.Name, filter.GetValue(criteria) ?? DBNull.Value);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(ReadRow(reader));
                    }
                }
            }
            return rows;
        }

        public void Insert(T entity)
        {
            // Id is not written; the second statement returns the rowid SQLite gave the new row,
            // which becomes entity.Id.
            PropertyInfo[] values = Columns.Where(p => p != Key).ToArray();
            string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2}); SELECT last_insert_rowid();",
                TableName,
                string.Join(", ", values.Select(p => p.Name)),
                string.Join(", ", values.Select(p => "@" + p.Name)));

            using (SqliteConnection connection = context.OpenConnection())
            using (SqliteCommand command = CreateCommand(connection, sql, entity, values))
            {
                // The rowid comes back as a 64-bit value; Convert.ToInt32 throws OverflowException
                // above Int32.MaxValue.
                Key.SetValue(entity, Convert.ToInt32(command.ExecuteScalar()));
            }
        }

        public void Update(T entity)
        {
            PropertyInfo[] values = Columns.Where(p => p != Key).ToArray();
            // A row with no matching Id leaves the table unchanged.
            string sql = string.Format("UPDATE {0} SET {1} WHERE {2} = @{2}",
                TableName,
                string.Join(", ", values.Select(p => p.Name + " = @" + p.Name)),
                KeyName);

            // Parameters come from all Columns, not only values, so @Id in the WHERE clause is
            // bound too.
            using (SqliteConnection connection = context.OpenConnection())
            using (SqliteCommand command = CreateCommand(connection, sql, entity, Columns))
            {
                command.ExecuteNonQuery();
            }
        }

        public void Delete(T entity)
        {
            string sql = string.Format("DELETE FROM {0} WHERE {1} = @{1}", TableName, KeyName);

            using (SqliteConnection connection = context.OpenConnection())
            using (SqliteCommand command = CreateCommand(connection, sql, entity, new[] { Key }))
            {
                command.ExecuteNonQuery();
            }
        }

        private static SqliteCommand CreateCommand(SqliteConnection connection, string sql, T entity, IEnumerable<PropertyInfo> parameters)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            foreach (PropertyInfo property in parameters)
            {
                // Null properties are bound as DBNull and stored as NULL.
                command.Parameters.AddWithValue("@" + property.Name, property.GetValue(entity) ?? DBNull.Value);
            }
            return command;
        }

        private static T ReadRow(SqliteDataReader reader)
        {
            T row = new T();
            foreach (PropertyInfo property in Columns)
            {
                // Each property needs a result column of the same name; SELECT * supplies them.
                int ordinal = reader.GetOrdinal(property.Name);
                if (reader.IsDBNull(ordinal))
                {
                    // A NULL column leaves the property at the default from new T().
                    continue;
                }
                // DateTime uses GetDateTime since SQLite has no date type; other values convert
                // invariantly, e.g. an INTEGER read as Int64 fills an int property.
                object value = property.PropertyType == typeof(DateTime)
                    ? reader.GetDateTime(ordinal)
                    : Convert.ChangeType(reader.GetValue(ordinal), property.PropertyType, CultureInfo.InvariantCulture);
                property.SetValue(row, value);
            }
            return row;
        }
    }
}
