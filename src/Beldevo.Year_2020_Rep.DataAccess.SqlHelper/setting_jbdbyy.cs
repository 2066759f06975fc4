/*
 * Maps last year's table columns to this year's using jtable/{year}/setting_jbdbyy.xml, and reads
 * a unit's last-year values through that map. GetLastSql parses the XML items and groups them by
 * table pair. For each group, ReadTable pulls renamed columns from the comparison database, opened
 * read-only. Any failure is logged and turns the whole result into null. The Instance holds no
 * data, so the file is read again on each call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.Model;
using Microsoft.Data.Sqlite;

namespace Beldevo.Year_2020_Rep.DataAccess.SqlHelper
{
    /// <summary>
    /// 基表对比上年数据的设置 (jtable/{年度}/setting_jbdbyy.xml): 上年表.列 与本年表.列 的对应,
    /// 并从上年账套取得单位的上年数据
    /// </summary>
    public class setting_jbdbyy
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(setting_jbdbyy));

        private static setting_jbdbyy _Instance = null;
        public static setting_jbdbyy Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new setting_jbdbyy();
                }
                return _Instance;
            }
        }

        #region 属性

        /// <summary>
        /// 设置文件路径
        /// </summary>
        private string SettingFile
        {
            // The path depends on UserContext.CurrentYear at call time, so changing the year
            // switches to another file.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("jtable/{0}/setting_jbdbyy.xml", UserContext.Instance.CurrentYear)); }
        }

        /// <summary>
        /// 是否有当前年度的上年数据对比设置文件
        /// </summary>
        public bool Havesetting_jbdbyyFile
        {
            get { return File.Exists(SettingFile); }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 取得单位的上年数据: 设置中的每张上年表一个 DataTable, 以本年表名、本年列名命名, 只含 zxxcfxxlb=xxlbdm 的行;
        /// tableName 对应的表排在最前. 上年账套中还没有该表时 DataTable 为空; 没有对比设置时返回 null
        /// </summary>
        public DataSet GetLastSql(string tableName, string dwdm, short xxlbdm, ModelComparedSetting cmp)
        {
            // A missing comparison database name or setting file means no comparison, which is
            // reported as null rather than as an empty DataSet.
            if (cmp == null || string.IsNullOrEmpty(cmp.LastDataBase) || !Havesetting_jbdbyyFile)
                return null;
            int year = UserContext.Instance.CurrentYear;
            // Attributes are named by year. For 2020 each item is read as table2019/column2019 and
            // table2020/column2020, and items missing either table name are dropped.
            var items = XDocument.Load(SettingFile).Root.Elements("item").Select(e => new
            {
                LastTable = (string)e.Attribute("table" + (year - 1)),
                LastColumn = (string)e.Attribute("column" + (year - 1)),
                Table = (string)e.Attribute("table" + year),
                Column = (string)e.Attribute("column" + year)
            }).Where(e => !string.IsNullOrEmpty(e.LastTable) && !string.IsNullOrEmpty(e.Table)).ToList();
            if (items.Count == 0)
                return null;
            DataSet ds = new DataSet();
            try
            {
                // The group whose current table equals tableName, ignoring case, gets key 0 and
                // all others get 1, which puts it first. OrderBy is stable and GroupBy keeps
                // first-occurrence order, so the remaining groups follow the XML order.
                foreach (var group in items.GroupBy(e => new { e.LastTable, e.Table }).OrderBy(g => string.Compare(g.Key.Table, tableName, true) == 0 ? 0 : 1))
                {
                    // Each last-year column is quoted and aliased to its current name, for example
                    // "a1" as "b1", after the three fixed columns. The DataTable therefore already
                    // carries this year's column names.
                    string columns = "zxxcfxxlb,gjcf,reserved," + string.Join(",", group.Select(e => string.Format("\"{0}\" as \"{1}\"", e.LastColumn, e.Column)));
                    // @p0 and @p1 carry dwdm and xxlbdm.
                    DataTable table = ReadTable(LastDataBaseFile(cmp), group.Key.LastTable, columns, "dwdm=@p0 and zxxcfxxlb=@p1", dwdm, xxlbdm);
                    table.TableName = group.Key.Table;
                    ds.Tables.Add(table);
                }
            }
            catch (Exception ex)
            {
                log.Error("读取上年数据出错", ex);
                return null;
            }
            return ds;
        }

        /// <summary>
        /// 上年账套的数据库文件 (相对于程序目录)
        /// </summary>
        internal static string LastDataBaseFile(ModelComparedSetting cmp)
        {
            // Path.Combine returns LastDataBase unchanged when it is an absolute path.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cmp.LastDataBase);
        }

        /// <summary>
        /// 从 SQLite 数据库文件中读取一张表, 文件或表不存在时返回空表; 参数依次为 @p0, @p1 ...
        /// </summary>
        internal static DataTable ReadTable(string dbFile, string table, string columns, string where, params object[] parameters)
        {
            DataTable result = new DataTable(table);
            // A missing file yields an empty table named after the source table instead of an
            // exception; GetLastSql then renames it.
            if (!File.Exists(dbFile))
                return result;
            using (SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = dbFile, Mode = SqliteOpenMode.ReadOnly }.ToString()))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "select count(*) from sqlite_master where type='table' and name=@p0";
                command.Parameters.AddWithValue("@p0", table);
                // Checking sqlite_master first means that a database which never had this table
                // returns an empty result rather than throwing.
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                    return result;
                command = connection.CreateCommand();
                command.CommandText = string.Format("select {0} from \"{1}\" where {2}", columns, table, where);
                for (int i = 0; i < parameters.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, parameters[i]);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    result.Load(reader);
                }
            }
            return result;
        }

        #endregion
    }
}
