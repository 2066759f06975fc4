/*
 * Unpacks a data package zip into a working folder under the system temp path and loads each XML
 * table file in it, except the package info file, into a SQLite database file. ImportData reads
 * the package info first and refuses a package whose account type differs from the expected one.
 * It then empties the folder, extracts the zip, and passes each table to ImportTable inside a
 * single transaction. ImportTable adapts to the target table: it creates the table when it is
 * missing, can first delete the unit's old rows, and inserts only the columns both sides have. The
 * folder path is the only state kept between calls, and the folder is removed after import unless
 * keepFolder was set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Microsoft.Data.Sqlite;

namespace Beldevo.Year_2020_Rep.DataTransService
{
    /// <summary>
    /// 数据包的导入 (格式见 ZipFileModel), 解压在临时工作目录中进行
    /// </summary>
    public class JTableExport
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(JTableExport));

        /// <summary>
        /// Fixed for the instance's lifetime, so two instances created with the same isImport share
        /// one folder, and DeleteFolder on either one wipes the other's files.
        /// </summary>
        private string _Folder;
        private bool _KeepFolder;
        private Action<string> _Progress;

        /// <param name="isImport">导入 (工作目录 Import) 或导出 (工作目录 Export)</param>
        /// <param name="keepFolder">导入后是否保留解压的文件</param>
        /// <param name="progress">每导入一张表时的通知, 可为 null</param>
        public JTableExport(bool isImport, bool keepFolder, Action<string> progress)
        {
            // With isImport true this is <temp>/Beldevo.Year_2020_Rep/Import; otherwise it ends in
            // Export.
            _Folder = Path.Combine(Path.GetTempPath(), "Beldevo.Year_2020_Rep", isImport ? "Import" : "Export");
            _KeepFolder = keepFolder;
            _Progress = progress;
        }

        #region 方法

        /// <summary>
        /// 清理工作目录
        /// </summary>
        public bool DeleteFolder()
        {
            // A recursive delete removes all files and subfolders, and a folder that doesn't exist
            // counts as success; any exception, such as a locked file, is logged and reported as
            // false instead of thrown.
            try
            {
                if (Directory.Exists(_Folder))
                    Directory.Delete(_Folder, true);
                return true;
            }
            catch (Exception ex)
            {
                log.Error("清理工作目录出错", ex);
                return false;
            }
        }

        /// <summary>
        /// 把数据包导入 SQLite 数据库文件 dbName, 表不存在时按包中的列建表
        /// </summary>
        /// <param name="isCover">先删除单位在各表中已有的数据</param>
        /// <param name="accountType">账套类型, 与数据包的不同时不导入</param>
        /// <returns>是否导入</returns>
        public bool ImportData(string zipPath, bool isCover, int accountType, string dbName)
        {
            // Read runs before the try block, so if it fails the working folder is untouched and
            // the exception goes to the caller.
            ZipFileModel info = ZipFileModel.Read(zipPath);
            // A mismatch returns false before anything is extracted or written to the database.
            if (info.AccountType != accountType)
            {
                log.Error(string.Format("数据包{0}的账套类型{1}与当前账套{2}不同", zipPath, info.AccountType, accountType));
                return false;
            }
            try
            {
                //工作目录中不留上一个数据包的文件
                DeleteFolder();
                // The DeleteFolder result above is ignored; overwrite set to true lets extraction
                // replace any file that could not be deleted instead of failing.
                ZipFile.ExtractToDirectory(zipPath, _Folder, true);
                using (SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbName }.ToString()))
                {
                    connection.Open();
                    // Every table goes through this one transaction: an exception in any table
                    // skips Commit, and disposing the uncommitted transaction rolls back all
                    // tables imported so far.
                    using (SqliteTransaction trans = connection.BeginTransaction())
                    {
                        // Only top-level *.xml files are read, in the order GetFiles returns them.
                        foreach (string file in Directory.GetFiles(_Folder, "*.xml"))
                        {
                            if (string.Compare(Path.GetFileName(file), ZipFileModel.InfoFileName, true) == 0)
                                continue;
                            DataTable table = new DataTable();
                            // The database table name comes from the TableName that ReadXml loads,
                            // not from the file name.
                            table.ReadXml(file);
                            ImportTable(table, info.XXDM, isCover, trans);
                            // Progress is reported before Commit, so a table that was already
                            // announced can still be rolled back if a later file fails.
                            if (_Progress != null)
                                _Progress(table.TableName);
                        }
                        trans.Commit();
                    }
                }
                // True is returned only after the commit has succeeded.
                return true;
            }
            finally
            {
                // This runs on success and on failure, so extracted files are removed in both
                // cases unless _KeepFolder is set.
                if (!_KeepFolder)
                    DeleteFolder();
            }
        }

        private static void ImportTable(DataTable table, string dwdm, bool isCover, SqliteTransaction trans)
        {
            using SqliteCommand command = trans.Connection.CreateCommand();
            command.Transaction = trans;
            command.CommandText = string.Format("PRAGMA table_info(\"{0}\")", table.TableName);
            List<string> existing = new List<string>();
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    existing.Add(reader.GetString(1));
            }
            // For a missing table the columns are typed from the DataColumn types through
            // SqliteType, and existing becomes the package's own columns so all of them are
            // inserted; the cover delete is skipped because the new table is empty.
            if (existing.Count == 0)
            {
                string columns = string.Join(",", table.Columns.Cast<DataColumn>().Select(c => string.Format("\"{0}\" {1}", c.ColumnName, SqliteType(c.DataType))));
                DataBaseHelper.ExecuteNonQuery(string.Format("create table \"{0}\"({1})", table.TableName, columns), trans);
                existing = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            }
            else if (isCover)
            {
                // Only rows of this unit (dwdm equal to the package's XXDM) are deleted, and other
                // units' rows remain; this needs the table to have a dwdm column.
                DataBaseHelper.ExecuteNonQuery(string.Format("delete from \"{0}\" where dwdm=@p0", table.TableName), trans, dwdm);
            }
            // Keeps the package columns whose names match an existing column, ignoring case.
            // Example: the database has (dwdm, A) and the package has (DWDM, A, B), so DWDM and A
            // are inserted and B is dropped.
            List<DataColumn> used = table.Columns.Cast<DataColumn>().Where(c => existing.Exists(e => string.Compare(e, c.ColumnName, true) == 0)).ToList();
            // Parameters @p0..@pn follow the order of used, which is the same order as the value
            // array built for each row below.
            string sql = string.Format("insert into \"{0}\"({1}) values({2})", table.TableName,
                string.Join(",", used.Select(c => "\"" + c.ColumnName + "\"")), string.Join(",", used.Select((c, i) => "@p" + i)));
            foreach (DataRow row in table.Rows)
            {
                // One insert runs per row, and DBNull values are passed as plain null.
                DataBaseHelper.ExecuteNonQuery(sql, trans, used.Select(c => row[c] == DBNull.Value ? null : row[c]).ToArray());
            }
        }

        /// <summary>
        /// Maps a .NET type to a SQLite column type by TypeCode: Int32 becomes integer and Decimal
        /// becomes real. Every other type, including String, Boolean, DateTime and the unsigned
        /// integers, becomes text.
        /// </summary>
        private static string SqliteType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    return "integer";
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return "real";
                default:
                    return "text";
            }
        }

        #endregion
    }
}
