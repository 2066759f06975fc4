/*
 * Answers whether last year's database, which sits beside the current one, records submit_enable
 * as 2 or 3. It finds the file from the current connection's data source and Account.DWDM, then
 * opens it read-only on its own SqliteConnection. A missing file or a missing appvar table counts
 * as no data.
 */
using System;
using System.IO;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Microsoft.Data.Sqlite;

namespace Beldevo.Year_2020_Rep.DataAccess.Fxbjy
{
    /// <summary>
    /// 分析表建议数据访问
    /// </summary>
    public class DALFxbjy : IDALFxbjy
    {
        /// <summary>
        /// 上一年度是否有分析表数据: 上年数据库 ({单位代码}_{上年}.db3, 与当前数据库同目录) 中
        /// 程序变量 submit_enable 为 2 (已生成分析表) 或 3 (已生成分析表建议)
        /// </summary>
        public bool lastYearHasData(int currentYear)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(DataBaseHelper.DBDataName));
            // For currentYear 2020 and DWDM 110101001 this gives 110101001_2019.db3 in the current
            // database's folder.
            string file = Path.Combine(folder, string.Format("{0}_{1}.db3", UserContext.Instance.Account.DWDM, currentYear - 1));
            if (!File.Exists(file))
                return false;
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = file;
            // ReadOnly mode means opening neither creates the file nor adds the tables that
            // ConnectionManager.CreateConnection would create.
            builder.Mode = SqliteOpenMode.ReadOnly;
            using (SqliteConnection connection = new SqliteConnection(builder.ToString()))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='appvar'";
                // Querying appvar in a database that lacks that table would throw, so the table's
                // presence is checked first.
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                    return false;
                command.CommandText = "SELECT COUNT(*) FROM appvar WHERE keyname='submit_enable' AND value IN ('2','3')";
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }
    }
}
