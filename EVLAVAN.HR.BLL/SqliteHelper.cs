using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;

namespace EVLAVAN.HR.BLL
{
    /// <summary>
    /// 本地 SQLite 数据库的访问；连接字符串取自程序配置的 "HR"，首次打开时建表
    /// </summary>
    internal static class SqliteHelper
    {
        private static readonly object locker = new object();
        private static bool schemaApplied;

        private static SqliteConnection Open()
        {
            var connection = new SqliteConnection(ConfigurationManager.ConnectionStrings["HR"].ConnectionString);
            connection.Open();
            lock (locker)
            {
                if (!schemaApplied)
                {
                    using (var reader = new StreamReader(typeof(SqliteHelper).Assembly.GetManifestResourceStream("schema.sql")))
                    using (var command = new SqliteCommand(reader.ReadToEnd(), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                    schemaApplied = true;
                }
            }
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
        {
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < args.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, args[i]);
            }
            return command;
        }

        /// <summary>
        /// 执行语句，参数依次为 @p0、@p1 …，返回影响的行数
        /// </summary>
        public static int Execute(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        public static long Scalar(string sql, params object[] args)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            {
                return Convert.ToInt64(command.ExecuteScalar());
            }
        }

        /// <summary>
        /// 查询，按列名填入实体的同名属性
        /// </summary>
        public static List<T> Query<T>(string sql, params object[] args) where T : new()
        {
            var list = new List<T>();
            using (var connection = Open())
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    T item = new T();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        var property = typeof(T).GetProperty(reader.GetName(i));
                        if (property != null && !reader.IsDBNull(i))
                        {
                            property.SetValue(item, Convert.ChangeType(reader.GetValue(i), property.PropertyType));
                        }
                    }
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// 插入实体的全部属性（id 除外）
        /// </summary>
        public static int Insert(string table, object entity)
        {
            var properties = entity.GetType().GetProperties().Where(p => p.Name != "id").ToList();
            string sql = "INSERT INTO " + table + " (" + string.Join(",", properties.Select(p => p.Name)) + ") VALUES ("
                + string.Join(",", properties.Select((p, i) => "@p" + i)) + ")";
            return Execute(sql, properties.Select(p => p.GetValue(entity)).ToArray());
        }
    }
}
