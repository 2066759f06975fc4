/*
 * Wraps the shared ConnectionManager for the data layer's SQL; each call either opens its own
 * connection or runs on a caller's transaction. CreateCommand binds values by position as @p0, @p1
 * and so on, so the SQL text must use those names in argument order. DBDataName reads the file
 * path back out of the stored connection string.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Beldevo.Year_2020_Rep.DataAccess;
using Microsoft.Data.Sqlite;

namespace Beldevo.Year_2020_Rep.DataAccess.SqlHelper
{
    /// <summary>
    /// 数据库操作帮助类
    /// </summary>
    public static class DataBaseHelper
    {
        /// <summary>
        /// 连接管理
        /// </summary>
        public static ConnectionManager Manager
        {
            get { return ConnectionManager.Instance; }
        }

        /// <summary>
        /// 当前数据库文件名
        /// </summary>
        public static string DBDataName
        {
            // The string is parsed on every read, so the result follows SetConnectionString.
            // DALFxbjy takes its folder to find last year's file.
            get { return new SqliteConnectionStringBuilder(Manager.ConnectionString).DataSource; }
        }

        /// <summary>
        /// 执行以 ';' 分隔的一批语句
        /// </summary>
        public static int ExecuteNonQuery(string sql)
        {
            // Blank SQL returns 0 without opening a connection, so it also skips the schema setup
            // that CreateConnection does on first open.
            if (string.IsNullOrWhiteSpace(sql))
                return 0;
            using (DbConnection connection = Manager.CreateConnection())
            using (DbTransaction trans = connection.BeginTransaction())
            {
                // The whole text runs as one command in one transaction, which is committed only
                // if the command completes.
                int count = ExecuteNonQuery(sql, trans);
                trans.Commit();
                return count;
            }
        }

        /// <summary>
        /// 在事务中执行语句
        /// </summary>
        public static int ExecuteNonQuery(string sql, DbTransaction trans, params object[] parameters)
        {
            // The command is built on trans.Connection and enlisted in trans; the caller owns both
            // and must commit. Microsoft.Data.Sqlite rejects a command on a connection with an
            // open transaction unless Transaction is set.
            using (DbCommand command = CreateCommand(sql, trans.Connection, parameters))
            {
                command.Transaction = trans;
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 查询, 返回数据表
        /// </summary>
        public static DataTable ExecuteDataTable(string sql, params object[] parameters)
        {
            using (DbConnection connection = Manager.CreateConnection())
            using (DbCommand command = CreateCommand(sql, connection, parameters))
            using (DbDataReader reader = command.ExecuteReader())
            {
                DataTable table = new DataTable();
                // Load reads every row before the reader and connection are disposed, so the
                // returned table stays usable.
                table.Load(reader);
                return table;
            }
        }

        /// <summary>
        /// 查询第一行第一列
        /// </summary>
        public static object ExecuteScalar(string sql, params object[] parameters)
        {
            using (DbConnection connection = Manager.CreateConnection())
            using (DbCommand command = CreateCommand(sql, connection, parameters))
            {
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// 参数依次命名为 @p0, @p1 ...
        /// </summary>
        private static DbCommand CreateCommand(string sql, DbConnection connection, object[] parameters)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < parameters.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                // Null arguments become DBNull so they bind as SQL NULL. For example, ("a", null)
                // binds @p0 to 'a' and @p1 to NULL.
                parameter.Value = parameters[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
