/*
 * Runs the current year's validation formulas over a DataSet of unit data and stores every failure
 * as a tip. A formula is compiled once if it is still runnable, applies to the mode and its table
 * is present. It is then evaluated for each row with a parameter map built from the matching row
 * of every table, plus every last-year table when the formula uses last-year data; a false result
 * becomes a ModelValidtip. SaveModelValidtipList then replaces the unit's rows in validtip inside
 * one transaction. The DataSet is kept in _DataSet so that RemoveFTableData can later tell which F
 * tables still exist.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Unity;
using RulesEngine;

namespace Beldevo.Year_2020_Rep.Formula.ValidTipService
{
    /// <summary>
    /// 保存前的数据校验: 用 JTableFormulaQueue 中的公式逐行检查单位数据, 不通过的写入校验提示表 validtip
    /// </summary>
    public class JTableValidate
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(JTableValidate));

        /// <summary>
        /// 最近一次校验的数据
        /// </summary>
        private DataSet _DataSet;

        #region 校验

        /// <summary>
        /// 校验并保存校验提示 (不含上年数据的公式)
        /// </summary>
        /// <param name="mode">拆分模式 ZXXCFMode+1</param>
        /// <returns>true表示校验通过</returns>
        public bool ValidateAndSaveModelValidtipList(DataSet ds, JTableSetting setting, int mode)
        {
            // Passing null for lastYearData makes every formula that refers to sn. data be skipped
            // in this call.
            return ValidateAndSaveModelValidtipList(ds, null, setting, mode);
        }

        /// <summary>
        /// 校验并保存校验提示, lastYearData 为 setting_jbdbyy.GetLastSql 取得的上年数据 (公式中的 sn.表.列)
        /// </summary>
        /// <param name="mode">拆分模式 ZXXCFMode+1</param>
        /// <returns>true表示校验通过</returns>
        public bool ValidateAndSaveModelValidtipList(DataSet ds, DataSet lastYearData, JTableSetting setting, int mode)
        {
            _DataSet = ds;
            List<ModelValidtip> tips = new List<ModelValidtip>();
            foreach (ModelValidateFormula formula in JTableFormulaQueue.Instance.Formulas)
            {
                // Each formula runs at most once until JTableFormulaQueue.SetAllCanRun resets the
                // flags. A second call without that reset runs nothing, saves an empty list and so
                // removes the unit's earlier tips.
                if (!formula.CanRun || !formula.IsForMode(mode) || !ds.Tables.Contains(formula.Table) || (formula.UseLastYear && lastYearData == null))
                    continue;
                // Cleared before compiling, so a formula that fails to compile is not tried again
                // in this round either.
                formula.CanRun = false;
                // A new parser is made for each formula. The same instance evaluates every row,
                // with that row's parameters set just before Execute.
                RuleParser ruleParser = new RuleParser();
                RulesEngine.Expression expression = ruleParser.Compile(formula.Formula);
                if (expression == null)
                {
                    log.Error(string.Format("校验公式错误{0}", formula.Formula));
                    continue;
                }
                foreach (DataRow row in ds.Tables[formula.Table].Rows)
                {
                    // Keys are table.column for this year's data, sn.table.column for last year's,
                    // and lsgxdm and xxlbdm from the setting. Values are invariant-culture
                    // strings, so a column c1 of table j1 holding 12.5 becomes j1.c1 = 12.5
                    // whatever the machine's locale.
                    var dic = new Dictionary<string, string>();
                    dic.Add("lsgxdm", setting.LSGXDM.ToString());
                    dic.Add("xxlbdm", setting.XXLBDM.ToString());
                    // Every table contributes its matching row, so a formula on one table can read
                    // cells of the others; a table with no matching row adds no keys.
                    foreach (DataTable table in ds.Tables)
                    {
                        AddParameters(dic, table.TableName + ".", FindRow(table, row, true));
                    }
                    if (formula.UseLastYear)
                    {
                        bool found = false;
                        foreach (DataTable table in lastYearData.Tables)
                        {
                            // Last-year rows are matched on zxxcfxxlb alone, ignoring gjcf and
                            // reserved.
                            DataRow lastRow = FindRow(table, row, false);
                            found |= lastRow != null;
                            AddParameters(dic, "sn." + table.TableName + ".", lastRow);
                        }
                        // When no last-year table has a matching row, the row is skipped without a
                        // tip, so missing history never fails a check.
                        if (!found)
                            continue;
                    }
                    ((ComputeExpression)ruleParser).SetParameters(dic);
                    object res = ruleParser.Execute(expression);
                    if (!(res is bool))
                    {
                        log.Error(string.Format("校验公式结果不是真假值{0}", formula.Formula));
                        break;
                    }
                    if (!(bool)res)
                    {
                        tips.Add(new ModelValidtip
                        {
                            DWDM = setting.DWDM,
                            JBDM = formula.Table,
                            CELLField = formula.Cells,
                            ZXXCFXXLB = row.Get<short>("zxxcfxxlb"),
                            GJCF = row.Get<short>("gjcf"),
                            Reserved = row.Get<int>("reserved"),
                            Message = formula.Message
                        });
                    }
                }
            }
            SaveModelValidtipList(setting.DWDM, tips);
            // True only when no formula produced a failing row. Formulas that were skipped, failed
            // to compile or gave a non-boolean result do not count as failures.
            return tips.Count == 0;
        }

        /// <summary>
        /// 同一拆分类别的行 (本年还要同一非同级拆分序号、保留标识)
        /// </summary>
        private static DataRow FindRow(DataTable table, DataRow row, bool sameGroup)
        {
            // A linear scan that returns the first row with the same zxxcfxxlb, plus the same gjcf
            // and reserved when sameGroup is true, or null if there is none. With duplicate keys,
            // later rows are never returned.
            foreach (DataRow item in table.Rows)
            {
                if (item.Get<int>("zxxcfxxlb") == row.Get<int>("zxxcfxxlb")
                    && (!sameGroup || (item.Get<int>("gjcf") == row.Get<int>("gjcf") && item.Get<int>("reserved") == row.Get<int>("reserved"))))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// A null row adds nothing. The indexer overwrites an existing key instead of throwing, and
        /// a DBNull cell becomes an empty string.
        /// </summary>
        private static void AddParameters(Dictionary<string, string> dic, string prefix, DataRow row)
        {
            if (row == null)
                return;
            foreach (DataColumn column in row.Table.Columns)
            {
                dic[prefix + column.ColumnName] = Convert.ToString(row[column], CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// 以本次结果替换单位的校验提示
        /// </summary>
        private static void SaveModelValidtipList(string dwdm, List<ModelValidtip> tips)
        {
            // The delete and the inserts share one transaction, so the unit's old tips are swapped
            // for the new set in a single commit.
            using (DbConnection connection = DataBaseHelper.Manager.CreateConnection())
            using (DbTransaction trans = connection.BeginTransaction())
            {
                // Runs before the inserts so tips from earlier rounds are not carried over; with
                // an empty list the unit is left with no tips.
                DataBaseHelper.ExecuteNonQuery("delete from validtip where dwdm=@p0", trans, dwdm);
                foreach (ModelValidtip tip in tips)
                {
                    DataBaseHelper.ExecuteNonQuery("insert into validtip(dwdm,jbdm,cellfield,zxxcfxxlb,gjcf,reserved,message) values(@p0,@p1,@p2,@p3,@p4,@p5,@p6)", trans,
                        tip.DWDM, tip.JBDM, tip.CELLField, tip.ZXXCFXXLB, tip.GJCF, tip.Reserved, tip.Message);
                }
                trans.Commit();
            }
        }

        #endregion

        #region F表

        /// <summary>
        /// 删除单位在非同级拆分表 (表名以 f 结尾) 中的残留数据: 最近一次校验的数据中没有的 F 表
        /// </summary>
        public void RemoveFTableData(string dwdm)
        {
            // The names come from the SQLite catalog. The LIKE pattern selects tables whose names
            // start with j and end with f, ignoring ASCII case.
            DataTable tables = DataBaseHelper.ExecuteDataTable("select name from sqlite_master where type='table' and name like 'j%f'");
            using (DbConnection connection = DataBaseHelper.Manager.CreateConnection())
            using (DbTransaction trans = connection.BeginTransaction())
            {
                foreach (DataRow row in tables.Rows)
                {
                    string name = row.Get<string>("name");
                    // F tables in the last validated DataSet keep their rows. For example, if j1f
                    // and j2f exist and the DataSet holds only j1f, the unit's rows are deleted
                    // from j2f only.
                    if (_DataSet == null || !_DataSet.Tables.Contains(name))
                    {
                        // The table name is inserted into the SQL text in double quotes because an
                        // identifier cannot be passed as a parameter; only dwdm is bound.
                        DataBaseHelper.ExecuteNonQuery(string.Format("delete from \"{0}\" where dwdm=@p0", name), trans, dwdm);
                    }
                }
                // All the deletes take effect together at this commit.
                trans.Commit();
            }
        }

        #endregion
    }
}
