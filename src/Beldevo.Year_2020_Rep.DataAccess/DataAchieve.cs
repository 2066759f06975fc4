/*
 * Supplies the table view's data from the current SQLite database: it reads a unit's tables and
 * state, saves and deletes them, and gives name lookups. Reads merge stored rows into DataTables
 * shaped by report mapping files. Saves and deletions run through DataBaseHelper inside one
 * transaction per call, so a call that fails keeps none of its changes. Rows are selected and
 * deleted by dwdm.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.DataAccess
{
    /// <summary>
    /// 基表数据的读取与保存 (SQLite), 宿主程序交给 JTableContext.Instance.DataAchieve
    /// </summary>
    public class DataAchieve : IDataAchieve
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(DataAchieve));

        #region 读取

        /// <summary>
        /// 读取单位的各表数据: 每张表一个 DataTable, 表名为数据表名, 有表映射时列与 MappingToDatatable 一致
        /// </summary>
        public DataSet Achieve(string[] tables, string dwdm)
        {
            DataSet ds = new DataSet();
            // When a {name}.xml file exists in this folder, it supplies the DataTable to fill;
            // otherwise the table starts with no columns.
            string folder = ReporterConfigratrue.GetReprotXMLFolder(UserContext.Instance.CurrentYear);
            foreach (string name in tables)
            {
                string mappingPath = Path.Combine(folder, name + ".xml");
                DataTable table = File.Exists(mappingPath)
                    ? ReporterConfigratrue.MappingToDatatable(ReporterConfigratrue.ReadMapping(mappingPath))
                    : new DataTable();
                table.TableName = name;
                // Each name is formatted into the SQL, so it must be an existing table, or the
                // query throws.
                DataTable stored = DataBaseHelper.ExecuteDataTable(string.Format("SELECT * FROM {0} WHERE dwdm=@p0", name), dwdm);
                // Stored columns missing from the mapped table are appended with their stored
                // type, so no stored value is dropped. Mapped columns with no stored counterpart
                // stay unfilled.
                foreach (DataColumn column in stored.Columns)
                {
                    if (!table.Columns.Contains(column.ColumnName))
                        table.Columns.Add(column.ColumnName, column.DataType);
                }
                foreach (DataRow row in stored.Rows)
                {
                    DataRow newRow = table.NewRow();
                    foreach (DataColumn column in stored.Columns)
                    {
                        // Copying by column name lets the mapped table order its columns
                        // differently from the database.
                        newRow[column.ColumnName] = row[column];
                    }
                    table.Rows.Add(newRow);
                }
                ds.Tables.Add(table);
            }
            return ds;
        }

        /// <summary>
        /// 读取单位的数据状态, 没有时返回 null
        /// </summary>
        public ModelJTableDataState AchieveDataState(string dwdm)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable("SELECT * FROM datastate WHERE dwdm=@p0", dwdm);
            if (table.Rows.Count == 0)
                return null;
            // Only the first matching row is used.
            DataRow row = table.Rows[0];
            ModelJTableDataState state = new ModelJTableDataState();
            state.DWDM = row.Get<string>("dwdm");
            state.DQDM = row.Get<string>("dqdm");
            state.State = row.Get<sbyte>("state");
            state.DataValid = row.Get<sbyte>("datavalid");
            state.ZXXCFMode = row.Get<sbyte>("zxxcfmode");
            state.ZXXCFExtend = row.Get<string>("zxxcfextend");
            state.DWOption = row.Get<sbyte>("dwoption");
            state.NullDescription = row.Get<string>("nulldescription");
            string updateTime = row.Get<string>("updatetime");
            // An empty or null value becomes DateTime.MinValue. Otherwise the text Save wrote as
            // yyyy-MM-dd HH:mm:ss is parsed with the invariant culture, so the round trip does not
            // depend on the machine's culture.
            state.UpdateTime = string.IsNullOrEmpty(updateTime) ? DateTime.MinValue : DateTime.Parse(updateTime, CultureInfo.InvariantCulture);
            state.Version = row.Get<string>("version");
            state.TBR = row.Get<string>("tbr");
            state.FZR = row.Get<string>("fzr");
            state.TEL = row.Get<string>("tel");
            return state;
        }

        #endregion

        #region 保存

        /// <summary>
        /// 保存数据状态
        /// </summary>
        public bool Save(ModelJTableDataState state)
        {
            // An empty table list with a null DataSet saves only the state row, because the loop
            // never reaches ds.
            return Save(state, new string[0], null);
        }

        /// <summary>
        /// 保存数据状态, 并以数据集中的行替换单位在这些表中的数据
        /// </summary>
        public bool Save(ModelJTableDataState state, string[] tableNames, DataSet ds)
        {
            try
            {
                using (DbConnection connection = DataBaseHelper.Manager.CreateConnection())
                using (DbTransaction trans = connection.BeginTransaction())
                {
                    // INSERT OR REPLACE writes the state whether or not a row exists; which
                    // existing row it replaces depends on the table's unique key.
                    DataBaseHelper.ExecuteNonQuery("INSERT OR REPLACE INTO datastate (dwdm, dqdm, state, datavalid, zxxcfmode, zxxcfextend, dwoption, nulldescription, updatetime, version, tbr, fzr, tel) "
                        + "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12)", trans,
                        state.DWDM, state.DQDM, state.State, state.DataValid, state.ZXXCFMode, state.ZXXCFExtend, state.DWOption, state.NullDescription,
                        state.UpdateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture), state.Version, state.TBR, state.FZR, state.TEL);
                    foreach (string name in tableNames)
                    {
                        // Names absent from the DataSet are skipped, so their stored rows are kept
                        // rather than cleared.
                        if (!ds.Tables.Contains(name))
                            continue;
                        DataTable table = ds.Tables[name];
                        // Deleting first replaces the unit's rows in full instead of merging them.
                        DataBaseHelper.ExecuteNonQuery(string.Format("DELETE FROM {0} WHERE dwdm=@p0", name), trans, state.DWDM);
                        string[] columns = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
                        // The INSERT lists the DataTable's own columns, so each of them must exist
                        // in the database table. For columns a and b it reads INSERT INTO t (a, b)
                        // VALUES (@p0, @p1), matching the ItemArray order.
                        string sql = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", name, string.Join(", ", columns),
                            string.Join(", ", columns.Select((c, i) => "@p" + i)));
                        foreach (DataRow row in table.Rows)
                        {
                            // Rows marked Deleted are skipped, since reading their ItemArray
                            // throws; their stored copy is already gone after the delete above.
                            if (row.RowState != DataRowState.Deleted)
                                DataBaseHelper.ExecuteNonQuery(sql, trans, row.ItemArray);
                        }
                    }
                    trans.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // The transaction was disposed without commit, so nothing from this call is kept
                // and the caller sees only false.
                log.Error("保存基表数据出错", ex);
                return false;
            }
        }

        #endregion

        #region 删除

        /// <summary>
        /// 删除单位的全部校验提示
        /// </summary>
        public void DeleteValidtip(string dwdm)
        {
            Execute(new[] { "DELETE FROM validtip WHERE dwdm=@p0" }, dwdm);
        }

        /// <summary>
        /// 删除单位某张表的校验提示
        /// </summary>
        public void DeleteValidtip(string dwdm, string sign)
        {
            Execute(new[] { "DELETE FROM validtip WHERE dwdm=@p0 AND jbdm=@p1" }, dwdm, sign);
        }

        /// <summary>
        /// 删除单位在这些表中的数据
        /// </summary>
        public void DeleteDatatables(string[] tables, string dwdm)
        {
            Execute(tables.Select(t => string.Format("DELETE FROM {0} WHERE dwdm=@p0", t)), dwdm);
        }

        /// <summary>
        /// 删除单位在这些表中的数据以及数据状态和校验提示
        /// </summary>
        public void DeleteDataStateVaildTipWithJTable(string[] tables, string dwdm)
        {
            // Table deletions run first, then datastate and validtip, all in one transaction and
            // all bound to the same @p0.
            Execute(tables.Select(t => string.Format("DELETE FROM {0} WHERE dwdm=@p0", t))
                .Concat(new[] { "DELETE FROM datastate WHERE dwdm=@p0", "DELETE FROM validtip WHERE dwdm=@p0" }), dwdm);
        }

        /// <summary>
        /// 在一个事务中执行语句
        /// </summary>
        private static void Execute(IEnumerable<string> sqls, params object[] parameters)
        {
            // Every statement gets the same parameter list, so each must give @p0 and any later
            // names the same meaning. An exception stops the loop and the uncommitted transaction
            // is discarded.
            using (DbConnection connection = DataBaseHelper.Manager.CreateConnection())
            using (DbTransaction trans = connection.BeginTransaction())
            {
                foreach (string sql in sqls)
                {
                    DataBaseHelper.ExecuteNonQuery(sql, trans, parameters);
                }
                trans.Commit();
            }
        }

        #endregion

        #region 非同级拆分名称

        /// <summary>
        /// 非同级拆分来源地区名称: 没有地区代码表, 以代码显示
        /// </summary>
        public string GJCFDQMC(string dqdm)
        {
            return dqdm;
        }

        /// <summary>
        /// 非同级拆分来源隶属关系名称: 没有隶属关系代码表, 以代码显示
        /// </summary>
        public string GJCFLSGX(short lsgxdm)
        {
            // For example, 14 is returned as "14".
            return lsgxdm.ToString();
        }

        #endregion
    }
}
