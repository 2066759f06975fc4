/*
 * Base class for tests that need a throwaway SQLite database. The constructor creates a unique
 * temp folder and sets up UserContext, UseDatabase points ConnectionManager at a file in that
 * folder, and Dispose removes the folder.
 */
using System;
using System.IO;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.Model.Enums;
using Microsoft.Data.Sqlite;

namespace Beldevo.Year_2020_Rep.JTableLib.Tests
{
    /// <summary>
    /// 每个测试一个临时目录, 其中的 SQLite 文件为当前数据库; 年度 2020, 单位 D1
    /// </summary>
    public abstract class TempDatabaseTest : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets a new GUID folder.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        protected TempDatabaseTest()
        {
            Directory.CreateDirectory(folder);
            UserContext.Instance.CurrentYear = 2020;
            UserContext.Instance.DataBaseOption = DataBaseOptions.SQLiteDB;
            UserContext.Instance.Account = new ModelAccount() { DWDM = "D1" };
        }

        protected void UseDatabase(string name)
        {
            ConnectionManager.Instance.SetConnectionString(string.Format("Data Source={0};New=True;Pooling=true;FailIfMissing=false", Path.Combine(folder, name)));
        }

        public virtual void Dispose()
        {
            // The connection pools are cleared first so that pooled connections release the
            // database files before the folder is deleted recursively.
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }
    }
}
