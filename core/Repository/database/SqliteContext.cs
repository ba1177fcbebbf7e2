/*
 * Lazily opened SQLite access point. The first Instance access builds the connection string from
 * the configured path and runs schema.sql once. After that, every repository call opens and
 * disposes its own short-lived connection.
 */
using System;
using System.IO;
using Dapper;
using HighWayIot.Config;
using Microsoft.Data.Sqlite;

namespace HighWayIot.Repository.database
{
    /// <summary>
    /// SQLite数据库：首次使用时按schema.sql建立缺少的表
    /// </summary>
    public sealed class SqliteContext
    {
        private static readonly Lazy<SqliteContext> lazy = new Lazy<SqliteContext>(() => new SqliteContext());

        public static SqliteContext Instance
        {
            get { return lazy.Value; }
        }

        private readonly string connectionString;

        private SqliteContext()
        {
            // Lets Dapper map columns such as START_TIME onto properties such as startTime, which
            // the entity classes depend on.
            DefaultTypeMap.MatchNamesWithUnderscores = true;
            connectionString = new SqliteConnectionStringBuilder
            {
                DataSource = Path.Combine(AppContext.BaseDirectory, AppConfig.Instance.databasePath)
            }.ToString();
            using (SqliteConnection connection = GetConnection())
            {
                // schema.sql is read from the program directory and run as one batch; if it fails,
                // Lazy caches the exception and rethrows it on every later Instance access.
                connection.Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            }
        }

        /// <summary>
        /// 打开一个新连接，由调用方释放
        /// </summary>
        public SqliteConnection GetConnection()
        {
            SqliteConnection connection = new SqliteConnection(connectionString);
            connection.Open();
            return connection;
        }
    }
}
