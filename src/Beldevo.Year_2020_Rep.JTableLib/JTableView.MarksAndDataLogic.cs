/*
 * Adds three jobs to the table view: moving the selection to a given table, walking through marked
 * cells across all tables, and checking that split rows in the data set pair up before they are
 * accepted. ShowDataChangeInfo and ShowNextMark search viewModel.JTables(), which holds plain
 * JTable entries and JTableSpliter entries that group several sub-tables. They move the selection
 * through viewModel.SelectedSettingItem and through the splitter's Switch. VaildateJTableDataLogic
 * reads only the tables whose setting has IsGJCF set, runs its checks in a fixed order, and stops
 * at the first failing stage with a message box and a false result.
 */
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Unity;
using GrapeCity.Windows.SpreadSheet.Data;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GemBox.Spreadsheet;
using Beldevo.Year_2020_Rep.Configuration;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// JTableView.xaml 的交互逻辑
    /// </summary>
    public partial class JTableView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Selects the table whose setting Sign matches the tip's JBDM; a null tip leaves the
        /// selection unchanged.
        /// </summary>
        public void ShowDataChangeInfo(jblrdbvalidtip jblrdbvalidtip)
        {
            if (jblrdbvalidtip == null)
                return;
            // Entries are scanned in order and the break makes the first match win, so a later
            // entry with the same sign is never selected.
            var children = viewModel.JTables();
            for (int index = 0; index < children.Count; index++)
            {
                if (children[index] is JTable)
                {
                    var child = children[index] as JTable;
                    // Passing true to string.Compare ignores case, so JBDM "ab" matches Sign "AB".
                    if (string.Compare(child.Setting.Sign, jblrdbvalidtip.JBDM, true) == 0)
                    {
                        viewModel.SelectedSettingItem = child.Setting;
                        break;
                    }
                }
                else if (children[index] is JTableSpliter)
                {
                    var child = children[index] as JTableSpliter;
                    var settings = child.Settings;
                    // A splitter matches when any one of its sub-settings carries the sign, not
                    // only its own Setting.
                    if (settings.Exists(item => string.Compare(item.Sign, jblrdbvalidtip.JBDM, true) == 0))
                    {
                        // The splitter's own Setting is selected first, so the splitter is the
                        // active entry before Switch moves it to the matching sub-table.
                        viewModel.SelectedSettingItem = child.Setting;
                        // The JBDM goes with the splitter's own zxxcfxxlb, gjcf and Reserved
                        // values; Reserved is narrowed to short by the cast.
                        child.Switch(jblrdbvalidtip.JBDM, child.Setting.zxxcfxxlb, child.Setting.gjcf, (short)child.Setting.Reserved);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while no comparer is set; otherwise it reloads the comparer from the
        /// current setting and the reporter's table list.
        /// </summary>
        public void ReLoadDataComparer()
        {
            if (JTableDataComparer != null)
            {
                // Several settings can point at the same DataTableName, so Distinct makes the
                // comparer receive each name only once.
                var tables = JTableContext.Instance.ReporterSetting.Tables.Select(iterator => iterator.DataTableName).Distinct().ToArray();
                JTableDataComparer.Load(JTableContext.Instance.Setting, tables);
            }
        }

        /// <summary>
        /// Moves to the next marked cell, searching in this order: the current table, the later
        /// sub-tables of the current splitter, the later entries, then from the first entry round
        /// to the current one. It stops at the first table where ShowNextMarkCell returns true.
        /// </summary>
        public  void ShowNextMark()
        {
            var table = viewModel.SelectedJTable;
            // This continues from the current table's active cell, so repeated calls step through
            // its marks before any other table is tried.
            var bShow = table.ShowNextMarkCell();

            if (!bShow)
            {
                if (viewModel.SelectedJTableBase is JTableSpliter)
                {
                    // Only sub-tables after the selected one are tried here; earlier ones are
                    // reached by the wrap-around loop.
                    var childern = (viewModel.SelectedJTableBase as JTableSpliter).AchieveJTables();
                    var index = childern.IndexOf(viewModel.SelectedJTable);
                    for (int i = index + 1; i < childern.Count; i++)
                    {
                        var temp = childern[i] as JTable;
                        // Resetting the active cell makes the search in a newly entered table
                        // start from its reset position, not from where its cursor was last left.
                        temp.ResetActiveCell();
                        bShow = temp.ShowNextMarkCell();
                        if (bShow)
                        {
                            (viewModel.SelectedJTableBase as JTableSpliter).Switch(temp.Setting);
                            break;
                        }
                    }
                    // Returns only when a later sub-table of the same splitter held a mark;
                    // otherwise the search goes on to the outer entries.
                    if (bShow) return;
                }
                var baseSetting = viewModel.SelectedJTableBase.Setting;
                // baseIndex comes from Items but is then used to index the JTables() list, so the
                // code relies on both lists having the same order and length.
                int baseIndex = viewModel.Items.IndexOf(baseSetting);
                var children = viewModel.JTables();
                // The !bShow condition also ends this loop after the inner splitter loop breaks,
                // because that break leaves only the inner loop.
                for (int indexJTableSetting = baseIndex + 1; !bShow && indexJTableSetting < viewModel.Items.Count; indexJTableSetting++)
                {
                    var child = children[indexJTableSetting];
                    if (child is JTable)
                    {
                        (child as JTable).ResetActiveCell();
                        bShow = (child as JTable).ShowNextMarkCell();
                        if (!bShow)
                            continue;

                        // Only a table that showed a mark becomes selected, so tables without
                        // marks are passed over without changing the selection.
                        viewModel.SelectedSettingItem = (child as JTable).Setting;
                        break;
                    }
                    else if (child is JTableSpliter)
                    {
                        var childern = (child as JTableSpliter).AchieveJTables();
                        for (int indexjTable = 0; indexjTable < childern.Count; indexjTable++)
                        {
                            var jTable = childern[indexjTable] as JTable;
                            jTable.ResetActiveCell();
                            bShow = jTable.ShowNextMarkCell();
                            if (bShow)
                            {
                                viewModel.SelectedSettingItem = (child as JTableSpliter).Setting;
                                (child as JTableSpliter).Switch(jTable.Setting);
                                break;
                            }
                        }
                    }
                }

                // The wrap-around runs up to and including baseIndex, so the current entry is
                // searched again from its reset position and earlier marks in it can be found.
                for (int indexJTableSetting = 0; !bShow && indexJTableSetting <= baseIndex; indexJTableSetting++)
                {
                    var child = children[indexJTableSetting];
                    if (child is JTable)
                    {
                        (child as JTable).ResetActiveCell();
                        bShow = (child as JTable).ShowNextMarkCell();
                        if (bShow)
                        {
                            viewModel.SelectedSettingItem = (child as JTable).Setting;
                            break;
                        }
                    }
                    else if (child is JTableSpliter)
                    {
                        var childern = (child as JTableSpliter).AchieveJTables();
                        for (int indexjTable = 0; indexjTable < childern.Count; indexjTable++)
                        {
                            var jTable = childern[indexjTable] as JTable;
                            jTable.ResetActiveCell();
                            bShow = jTable.ShowNextMarkCell();
                            if (bShow)
                            {
                                viewModel.SelectedSettingItem = (child as JTableSpliter).Setting;
                                (child as JTableSpliter).Switch(jTable.Setting);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks, across every IsGJCF table in ds, that the split rows pair up. Each failing stage
        /// shows a message and returns false, so later stages run only when the earlier ones pass.
        /// </summary>
        public bool VaildateJTableDataLogic(DataSet ds)
        {
            // Each entry holds a row's zxxcfxxlb, sourcedqdm and sourcelsgxdm, plus the Sign of
            // the table that row came from.
            List<GenericKV<Int16, string, Int16, string>> combinedCFStandardItemies =
                new List<GenericKV<short, string, short, string>>();

            // All three stages read only these tables; FindAll returns an empty list when none
            // match, and then the method returns true.
            var itemies = JTableContext.Instance.ReporterSetting.Tables.FindAll(itor => itor.IsGJCF);
            #region 由国家拆分到省
            foreach (var gjcfItem in itemies)
            {
                // A table named by a setting but absent from ds is skipped, not treated as an
                // error.
                if (ds.Tables.Contains(gjcfItem.DataTableName))
                {
                    for (int index = 0; index < ds.Tables[gjcfItem.DataTableName].Rows.Count; index++)
                    {
                        var zxxcfxxlb = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("zxxcfxxlb");
                        var sourcedqdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<string>("sourcedqdm");
                        var sourcelsgxdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("sourcelsgxdm");
                        // The first stage counts only rows whose zxxcfxxlb appears in
                        // viewModel.GJCFXXLBS.
                        if (viewModel.GJCFXXLBS.Contains(zxxcfxxlb))
                        {
                            var existing = combinedCFStandardItemies.Find(
                            itor =>
                            {
                                // A row pairs with an open entry that has the same three keys from
                                // a different table. For example, row (3,"11",1) in table A opens
                                // an entry and the same key in table B closes it. A third table C
                                // with that key opens it again, and the stage then fails.
                                return itor.Key1 == zxxcfxxlb && itor.Key2 == sourcedqdm && itor.Key3 == sourcelsgxdm
                                && itor.Key4 != gjcfItem.Sign;
                            }
                            );
                            // A duplicate key within one table has the same Sign, so it never
                            // closes its own entry and is added as a further open entry.
                            if (existing == null)
                                combinedCFStandardItemies.Add(
                                    new GenericKV<Int16, string, Int16, string>
                                    (zxxcfxxlb, sourcedqdm, sourcelsgxdm, gjcfItem.Sign)
                                    );
                            else
                            {
                                // Removing the matched entry means each entry pairs with exactly
                                // one row.
                                combinedCFStandardItemies.Remove(existing);
                            }
                            
                        }
                    }
                }
            }
            // Any entry left open is a row without a partner in another table.
            if (combinedCFStandardItemies.Count > 0)
            {
                var builder = new StringBuilder();
                // Only the distinct zxxcfxxlb values are reported, so several open entries of one
                // category give a single line.
                foreach (var item in combinedCFStandardItemies.Select(itor => itor.Key1).Distinct())
                {
                    builder.AppendFormat("\"非同级拆分学校类别代码:{0}\"缺少必须拆分\n", item);
                }
                MessageBox.Show(builder.ToString());
                return false;
            }
            // The list is emptied so the second stage starts from no open entries.
            combinedCFStandardItemies.Clear();

            #endregion

            #region 由省(报部门未拆分单位设置)拆分到市

            // The second stage uses the same pairing as the first but applies it to every row,
            // whatever its zxxcfxxlb.
            foreach (var gjcfItem in itemies)
            {
                if (ds.Tables.Contains(gjcfItem.DataTableName))
                {
                    for (int index = 0; index < ds.Tables[gjcfItem.DataTableName].Rows.Count; index++)
                    {
                        var zxxcfxxlb = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("zxxcfxxlb");
                        var sourcedqdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<string>("sourcedqdm");
                        var sourcelsgxdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("sourcelsgxdm");
                        var existing = combinedCFStandardItemies.Find(
                        itor =>
                        {
                            return itor.Key1 == zxxcfxxlb && itor.Key2 == sourcedqdm && itor.Key3 == sourcelsgxdm
                            && itor.Key4 != gjcfItem.Sign;
                        }
                        );
                        if (existing == null)
                            combinedCFStandardItemies.Add(
                                new GenericKV<Int16, string, Int16, string>
                                (zxxcfxxlb, sourcedqdm, sourcelsgxdm, gjcfItem.Sign)
                                );
                        else
                        {
                            combinedCFStandardItemies.Remove(existing);
                        }
                    }
                }

            }
            if (combinedCFStandardItemies.Count > 0)
            {
                var builder = new StringBuilder();
                // Each open entry is reported with its sourcedqdm and sourcelsgxdm, and duplicates
                // are not merged.
                foreach (var item in combinedCFStandardItemies)
                {
                    builder.AppendFormat("\"资金来源地区:{0},资金来源部门:{1}\"缺少对应的非同级拆分\n", item.Key2, item.Key3);
                }
                MessageBox.Show(builder.ToString());
                return false;
            }

            combinedCFStandardItemies.Clear();
            #endregion

            #region 报表直接填列，一般是市县预算拆分到部门
            /*
             * 一般单位不拆分部门 或一般单位拆分部门
             */
            if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)//名单排除的一般单位
            {
                #region
                // In XX mode, the (sourcedqdm, sourcelsgxdm) pairs of rows whose category is in
                // xxlbdmNeedCF are collected first, without duplicates.
                var keysCF = new List<GenericKV<string, short>>();
                foreach (var gjcfItem in itemies)
                {
                    if (ds.Tables.Contains(gjcfItem.DataTableName))
                    {
                        for (int index = 0; index < ds.Tables[gjcfItem.DataTableName].Rows.Count; index++)
                        {
                            var zxxcfxxlb = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("zxxcfxxlb");
                            var sourcedqdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<string>("sourcedqdm");
                            var sourcelsgxdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("sourcelsgxdm");

                            if (JTableZXXCFHelper.xxlbdmNeedCF.Contains(zxxcfxxlb))
                            {
                                if (!keysCF.Exists(itor => itor.Key1 == sourcedqdm && itor.Key2 == sourcelsgxdm))
                                {
                                    keysCF.Add(new GenericKV<string, short>(sourcedqdm, sourcelsgxdm));
                                }
                            }

                        }
                    }
                }
                foreach (var gjcfItem in itemies)
                {
                    if (ds.Tables.Contains(gjcfItem.DataTableName))
                    {
                        for (int index = 0; index < ds.Tables[gjcfItem.DataTableName].Rows.Count; index++)
                        {
                            var zxxcfxxlb = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("zxxcfxxlb");
                            var sourcedqdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<string>("sourcedqdm");
                            var sourcelsgxdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("sourcelsgxdm");
                            // Every row outside the xxlbdmNeedCF categories must then share a
                            // source pair with at least one row inside them.
                            if (!JTableZXXCFHelper.xxlbdmNeedCF.Contains(zxxcfxxlb))
                            {
                                if (!keysCF.Exists(itor => itor.Key1 == sourcedqdm && itor.Key2 == sourcelsgxdm))
                                {
                                    // Only the first failing row is reported, because the method
                                    // returns at once.
                                    MessageBox.Show(string.Format("\"非同级拆分学校类别代码:{0},资金来源地区:{1},资金来源部门:{2}\"缺少对应的非同级拆分\n", zxxcfxxlb, sourcedqdm, sourcelsgxdm));
                                    return false;
                                }
                            }
                        }
                    }

                }
                #endregion
            }
            else if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.ZXX)// 一般单位拆分
            {
                #region  拆分完成后，所有的学校类别代码都要拆分
                // ZXX mode reverses the roles: pairs come from the rows outside xxlbdmNeedCF.
                var keysCF = new List<GenericKV<string, short>>();
                foreach (var gjcfItem in itemies)
                {
                    if (ds.Tables.Contains(gjcfItem.DataTableName))
                    {
                        for (int index = 0; index < ds.Tables[gjcfItem.DataTableName].Rows.Count; index++)
                        {
                            var zxxcfxxlb = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("zxxcfxxlb");
                            var sourcedqdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<string>("sourcedqdm");
                            var sourcelsgxdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("sourcelsgxdm");
                            if (!JTableZXXCFHelper.xxlbdmNeedCF.Contains(zxxcfxxlb))
                            {
                                if (!keysCF.Exists(itor => itor.Key1 == sourcedqdm && itor.Key2 == sourcelsgxdm))
                                {
                                    keysCF.Add(new GenericKV<string, short>(sourcedqdm, sourcelsgxdm));
                                }
                            }

                        }
                    }
                }
                foreach (var gjcfItem in itemies)
                {
                    if (ds.Tables.Contains(gjcfItem.DataTableName))
                    {
                        for (int index = 0; index < ds.Tables[gjcfItem.DataTableName].Rows.Count; index++)
                        {
                            var zxxcfxxlb = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("zxxcfxxlb");
                            var sourcedqdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<string>("sourcedqdm");
                            var sourcelsgxdm = ds.Tables[gjcfItem.DataTableName].Rows[index].Get<Int16>("sourcelsgxdm");
                            // Every row inside xxlbdmNeedCF must then share a source pair with a
                            // row outside it.
                            if (JTableZXXCFHelper.xxlbdmNeedCF.Contains(zxxcfxxlb))
                            {
                                if (!keysCF.Exists(itor => itor.Key1 == sourcedqdm && itor.Key2 == sourcelsgxdm))
                                {
                                    MessageBox.Show(string.Format("\"非同级拆分学校类别代码:{0},资金来源地区:{1},资金来源部门:{2}\"缺少对应的非同级拆分\n", zxxcfxxlb, sourcedqdm, sourcelsgxdm));
                                    return false;
                                }
                            }
                        }
                    }

                }
                #endregion
            }
            #endregion
            // Reached when every stage passes; for any mode other than XX or ZXX, the third stage
            // is skipped entirely.
            return true;
        }
    }

}
