/*
 * Keeps the single connection string for the current SQLite database and hands out opened
 * connections. SetConnectionString turns the key=value form into a Microsoft.Data.Sqlite string.
 * CreateConnection opens a new connection on every call and, while a file's user_version is still
 * 0, runs the embedded CreateTables.sql and sets the version to 1. Callers own and dispose each
 * connection returned.
 */
using System;
using System.Data.Common;
using System.IO;
using Beldevo.Year_2020_Rep.Model.Enums;
using Microsoft.Data.Sqlite;

namespace Beldevo.Year_2020_Rep.DataAccess
{
    /// <summary>
    /// 数据库连接管理 (SQLite)
    /// </summary>
    public class ConnectionManager
    {
        private static ConnectionManager _Instance = null;
        public static ConnectionManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new ConnectionManager();
                }
                return _Instance;
            }
        }

        private DataBaseOptions _DataBaseOption = DataBaseOptions.SQLiteDB;
        /// <summary>
        /// 数据库选项
        /// </summary>
        public DataBaseOptions DataBaseOption
        {
            get { return _DataBaseOption; }
            set { _DataBaseOption = value; }
        }

        private string _ConnectionString;
        /// <summary>
        /// 当前连接字符串 (Microsoft.Data.Sqlite 格式)
        /// </summary>
        public string ConnectionString
        {
            get { return _ConnectionString; }
        }

        /// <summary>
        /// 切换数据库连接, 接受 "Data Source=...;New=True;Pooling=true;FailIfMissing=false" 形式
        /// </summary>
        public void SetConnectionString(string connectionString)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            // Pairs are split on ';' and on their first '='. Keys are compared without regard to
            // case, and other keys such as New are dropped.
            foreach (string part in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = part.IndexOf('=');
                string key = (index < 0 ? part : part.Substring(0, index)).Trim();
                string value = index < 0 ? string.Empty : part.Substring(index + 1).Trim();
                if (string.Compare(key, "Data Source", true) == 0)
                    builder.DataSource = value;
                else if (string.Compare(key, "Pooling", true) == 0)
                    builder.Pooling = bool.Parse(value);
                else if (string.Compare(key, "FailIfMissing", true) == 0)
                    builder.Mode = bool.Parse(value) ? SqliteOpenMode.ReadWrite : SqliteOpenMode.ReadWriteCreate;
            }
            _ConnectionString = builder.ToString();
        }

        /// <summary>
        /// 打开一个新连接; 首次打开数据库文件时 (user_version 为 0) 建立基表数据库结构
        /// </summary>
        public DbConnection CreateConnection()
        {
            SqliteConnection connection = new SqliteConnection(_ConnectionString);
            try
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "PRAGMA user_version";
                    // A new SQLite file reports user_version 0. After the script runs it reports
                    // 1, so later connections skip the creation step.
                    if (Convert.ToInt64(command.ExecuteScalar()) == 0)
                    {
                        // If no resource is embedded under exactly this name, the stream is null
                        // and the StreamReader constructor throws.
                        using (Stream stream = typeof(ConnectionManager).Assembly.GetManifestResourceStream("CreateTables.sql"))
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // The version bump is appended last, so it runs only after every
                            // earlier statement in the script has succeeded.
                            command.CommandText = reader.ReadToEnd() + "PRAGMA user_version = 1;";
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                // The failed connection is disposed before the exception is rethrown, so callers
                // never receive a connection they would have to clean up.
                connection.Dispose();
                throw;
            }
            return connection;
        }
    }
}
