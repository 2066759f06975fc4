/*
 * Runs the save, split and validation flow of the report table control, builds its navigation
 * tree, and reacts to trigger actions raised by cell changes. Save clears error marks, runs the
 * logic checks and, when asked and ZXXCFMode is above zero, splits the data either by ratio or by
 * report. It then fetches the dataset again, validates it, sets the shared DataState to Valid or
 * Mid, and persists the tables. Vaildate adds last-year data to the check when a comparison
 * setting exists, and can import a last-year SQLite package first. All of these methods share
 * state through viewModel and the JTableContext.Instance and UserContext.Instance singletons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Formula.ValidTipService;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibCollection;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;

using Beldevo.Year_2020_Rep.Model.Enums;
using Beldevo.Year_2020_Rep.Unity;


using Beldevo.Year_2020_Rep.DataTransService;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// JTableView.xaml 的交互逻辑
    /// </summary>
    public partial class JTableView : UserControl, IDisposable, INotifyPropertyChanged
    {
        #region TriggerAcionName&Args
        /// <summary>
        /// Dispatches on the action name, and other names do nothing. "gjcf" adds or removes the
        /// cell's zxxcfxxlb in viewModel.GJCFXXLBS according to value. "askgjcf" asks the user
        /// before adding it.
        /// </summary>
        void OnTriggerRaised(JTableCellValueChanged e, string action, bool value)
        {
            switch (action)
            {
                case "gjcf":

                    if (value)
                    {
                        // Returning here keeps GJCFXXLBS free of duplicate categories.
                        if (viewModel.GJCFXXLBS.Contains(e.Setting.zxxcfxxlb)) { return; }
                        viewModel.GJCFXXLBS.Add(e.Setting.zxxcfxxlb);
                    }
                    else
                    {
                        if (viewModel.GJCFXXLBS.Contains(e.Setting.zxxcfxxlb))
                        {
                            viewModel.GJCFXXLBS.Remove(e.Setting.zxxcfxxlb);
                        }
                    }
                    break;
                case "askgjcf":

                    // Only prompts when value is true, the category is not yet recorded and a
                    // setting item is selected.
                    if (value && !viewModel.GJCFXXLBS.Contains(e.Setting.zxxcfxxlb) && viewModel.SelectedSettingItem != null)
                    {
                        //如果存在拆分情况
                        bool alreadySplit = false;
                        UIElementCollection jTables = viewModel.JTables();
                        // Every rendered table is scanned. A JTableSpliter for the same category
                        // that already holds more than one setting means the split exists, so no
                        // prompt is shown.
                        for (int i = 0; i < jTables.Count; i++)
                        {
                            if (jTables[i] is JTableSpliter)
                            {
                                JTableSpliter sp = jTables[i] as JTableSpliter;
                                if (sp.Setting.zxxcfxxlb == e.Setting.zxxcfxxlb && sp.Settings.Count > 1)
                                {
                                    alreadySplit = true;
                                }
                            }
                        }
                        if (alreadySplit) return;
                        Trace.WriteLine("共建拆分:" + e.Setting.zxxcfxxlb);
                        MessageDialog md = new MessageDialog
                        {
                            Message =
                                "如果其中有206类科研经费，则需要拆分，是否拆分？"
                        };
                        // OK hides the popup, records the category and re-runs the "gjcf" command.
                        // Cancel only hides the popup, so the category stays unrecorded and the
                        // question can be asked again later.
                        md.OnOkHandler += (s, b) =>
                        {
                            popup.Visibility = Visibility.Collapsed;
                            viewModel.GJCFXXLBS.Add(e.Setting.zxxcfxxlb);
                            CommandStringArgExecute("gjcf");
                        };
                        md.OnCancelHandler += (s, b) =>
                        {
                            popup.Visibility = Visibility.Collapsed;
                        };
                        // The dialog is hosted in the shared popup, which stays visible until one
                        // of the two handlers collapses it.
                        popup.Child = md;
                        popup.Visibility = Visibility.Visible;
                    }
                    break;
            }
        }
        #endregion

        #region RenderJTableTree
        /// <summary>
        /// Builds tree2's items from the rendered tables. With fewer than 4 tables, each one
        /// becomes a flat red top-level node. Otherwise tables are grouped under parent nodes named
        /// by Setting.XXLB, and a new parent starts whenever zxxcfxxlb changes.
        /// </summary>
        void RenderJTableTree()
        {
            UIElementCollection jTables = viewModel.JTables();
            ObservableCollection<JTableNode> jTableNodes =
                new ObservableCollection<JTableNode>();
            if (jTables.Count < 4) //因为最小的XXLB(综合大字段)=4 所以如果小于4,就不需要根结点了
            {
                for (int i = 0; i < jTables.Count; i++)
                {
                    IJTableBase jTable = jTables[i] as IJTableBase;
                    JTableNode jTableNode = new JTableNode();
                    jTableNode.FontSize = 14;
                    jTableNode.Foreground = new SolidColorBrush(Colors.Red);
                    jTableNode.NodeName = jTable.Setting.Name2;
                    jTableNode.Tag = jTable.Setting;
                    jTableNodes.Add(jTableNode);
                }
            }
            else //根结点==等于XXLB 前面 那个题目 其实就是XXLB
            {
                // Starting at -1 makes the first table open a group, unless its zxxcfxxlb is
                // itself -1.
                short xxlbTag = -1;
                JTableNode pJTableNode = null;
                for (int i = 0; i < jTables.Count; i++)
                {
                    IJTableBase jTable = jTables[i] as IJTableBase;
                    // Grouping relies on tables of one category being adjacent. For example,
                    // categories 4,4,5,4 produce three parent nodes, not two.
                    if (xxlbTag != jTable.Setting.zxxcfxxlb)
                    {
                        // The finished group is pushed only when the next group starts. The last
                        // group is pushed separately after the final table.
                        if (pJTableNode != null)
                        {
                            jTableNodes.Add(pJTableNode);
                        }
                        pJTableNode = new JTableNode();
                        pJTableNode.NodeName = jTable.Setting.XXLB;
                        pJTableNode.FontSize = 14;
                        // The first group is drawn red and every later group blue.
                        pJTableNode.Foreground = i == 0
                            ? new SolidColorBrush(Colors.Red)
                            : new SolidColorBrush(Colors.Blue);
                        pJTableNode.ChildNodes = new ObservableCollection<JTableNode>();
                        // The table that opens a group becomes a plain leaf even when it is a
                        // JTableSpliter, so its split settings are not expanded here.
                        pJTableNode.ChildNodes.Add(new JTableNode()
                        {
                            NodeName = jTable.Setting.Name2,
                            Tag = jTable.Setting
                        });
                        xxlbTag = jTable.Setting.zxxcfxxlb;
                    }
                    else
                    {
                        // Later tables in the same group: a JTable becomes a leaf, and anything
                        // else is treated as a JTableSpliter with its own sub-node.
                        if (jTable is JTable)
                        {
                            pJTableNode.ChildNodes.Add(new JTableNode()
                            {
                                NodeName = jTable.Setting.Name2,
                                Tag = jTable.Setting
                            });
                        }
                        else
                        {
                            JTableSpliter sp = jTable as JTableSpliter;
                            #region 拆分根节点
                            JTableNode sNode = new JTableNode()
                            {
                                NodeName = sp.Setting.Name2,
                                Tag = sp.Setting,
                                ChildNodes = new ObservableCollection<JTableNode>()
                            };
                            #endregion
                            // Children of a split node are the spliter's Settings other than its
                            // own Setting (compared with !=), and each one keeps TagParent
                            // pointing at that main setting.
                            for (int j = 0; j < sp.Settings.Count; j++)
                            {
                                if (sp.Settings[j] != sp.Setting)
                                    sNode.ChildNodes.Add(new JTableNode()
                                    {
                                        NodeName = sp.Settings[j].Name2,
                                        Tag = sp.Settings[j],
                                        TagParent = sp.Setting
                                    });
                            }
                            pJTableNode.ChildNodes.Add(sNode);
                        }
                    }

                    // The final group has no following table to trigger its push, so it is added
                    // here.
                    if (i == jTables.Count - 1)
                    {
                        if (pJTableNode != null)
                            jTableNodes.Add(pJTableNode);
                    }
                }
                #region 只有一轮节点的情况,删除根节点
                // If the first root has children but an empty name, the whole list is cleared and
                // replaced by that root's children. Any other roots are dropped as well.
                if (jTableNodes.Count > 0)
                {
                    if (jTableNodes[0].ChildNodes == null || jTableNodes[0].ChildNodes.Count == 0)
                    {
                    }
                    else
                    {
                        JTableNode pNode = jTableNodes[0];
                        if (string.IsNullOrEmpty(pNode.NodeName))
                        {
                            jTableNodes.Clear();
                            for (int j = 0; j < pNode.ChildNodes.Count; j++)
                            {
                                jTableNodes.Add(pNode.ChildNodes[j]);
                            }
                        }
                    }
                }
                #endregion
            }
            // When DWDM ends in X, ignoring case, the direct children of each root are pruned.
            // Roots and deeper nodes are not touched. For XXLBDM 941, only j1_2, j1_3, j2_2 and
            // j2_3 are kept. For other codes, j1_5 and j2_4 are also kept.
            if (!string.IsNullOrEmpty(viewModel.SelectedSettingItem2.DWDM) && viewModel.SelectedSettingItem2.DWDM.ToUpper().EndsWith("X"))
            {
                foreach (JTableNode item in jTableNodes)
                {
                    if (item.ChildNodes != null && item.ChildNodes.Count > 0)
                    {
                        // Walking backwards lets removals happen without shifting the indices
                        // still to be visited. Flat nodes from the small-table branch have null
                        // ChildNodes and are skipped.
                        for (int i = item.ChildNodes.Count - 1; i >= 0; i--)
                        {
                            JTableSettingItem jtableItem = (JTableSettingItem)item.ChildNodes[i].Tag;
                            if (jtableItem.XXLBDM == 941)
                            {

                            }
                            else
                            {
                                if (jtableItem.DataTableName == "j1_2" || jtableItem.DataTableName == "j1_3" || jtableItem.DataTableName == "j1_5" || jtableItem.DataTableName == "j2_2" || jtableItem.DataTableName == "j2_3" || jtableItem.DataTableName == "j2_4")
                                {

                                }
                                else {
                                    item.ChildNodes.Remove(item.ChildNodes[i]);
                                    // continue skips the 941 check for a node that was just
                                    // removed, and for non-941 items that check could not match
                                    // anyway.
                                    continue;
                                }
                            }
                            if (jtableItem.XXLBDM == 941)
                            {
                                if (jtableItem.DataTableName == "j1_2" || jtableItem.DataTableName == "j1_3" || jtableItem.DataTableName == "j2_2" || jtableItem.DataTableName == "j2_3")
                                {
                                }
                                else {
                                    item.ChildNodes.Remove(item.ChildNodes[i]);
                                }
                            }
                        }
                    }
                }
            }
            tree2.ItemsSource = jTableNodes;
        }
        #endregion

        #region Save&Split

        /// <summary>
        /// withSplit allows the split step. The state becomes Valid only if validation passes and
        /// the split, when run, reports usable data.
        /// </summary>
        void Save(bool withSplit)
        {
            var jTables = viewModel.JTables();
            // Marks are cleared first, so only errors from this run stay highlighted.
            for (var i = 0; i < jTables.Count; i++)
            {
                ((IJTableBase)jTables[i]).ClearMark();
            }
            // Each logic check stops the save on failure. The data check runs on a freshly fetched
            // dataset.
            if (!VaildateJTableLogic()) return;
            var dataSet = viewModel.AchieveDataSet();
            if (!VaildateJTableDataLogic(dataSet)) return;
            ModelJTableDataState dataState;
            // Stays true unless Split returns false. It is later used to choose between the Valid
            // and Mid states and the messages shown.
            bool useLastYearData = true;
            // The ratio split (XX mode) and the report split are the two paths. With ZXXCFMode 0
            // or withSplit false, no split runs.
            if (withSplit && JTableContext.Instance.DataState.ZXXCFMode > 0)
            {
                if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX) //按比例拆分
                {
                    //判断年初年末是否为零
                    bool yearZero = false;
                    var j2_1 = dataSet.Tables["j2_1"];
                    //zxxcfxxlb=当前学校姓质类别 xxlbdm当前类别日
                    if (j2_1 != null)
                    {
                        var mappings = JTableContext.Instance.GetAllMapping();
                        // Finds the j2_1 mapping, then the row whose zxxcfxxlb equals its xxlbdm,
                        // then the columns mapped from original positions (8,1) and (20,1).
                        var mapping = mappings.Find(itor => itor.Sign == "j2_1");
                        if (mapping != null)
                        {
                            //找到
                            DataRow itemRow = null;
                            for (int ir = 0; ir < j2_1.Rows.Count; ir++)
                            {
                                if (j2_1.Rows[ir].Get<int>("zxxcfxxlb") == j2_1.Rows[ir].Get<int>("xxlbdm"))
                                {
                                    itemRow = j2_1.Rows[ir];
                                    break;
                                }
                            }
                            if (itemRow != null)
                            {
                                var item1 = mapping.Items.Find(itor => itor.OrgPosition != null && itor.OrgPosition[0] == 8 && itor.OrgPosition[1] == 1);
                                var item2 = mapping.Items.Find(itor => itor.OrgPosition != null && itor.OrgPosition[0] == 20 && itor.OrgPosition[1] == 1);
                                if (item1 != null && item2 != null)
                                {
                                    double v1 = itemRow.Get<double>(item1.DataColumnName);
                                    double v2 = itemRow.Get<double>(item2.DataColumnName);
                                    // If those two values sum to zero or less, for example 0 and
                                    // 0, a ratio split cannot be used.
                                    if (v1 + v2 <= 0)
                                    {
                                        yearZero = true;
                                    }
                                }
                            }
                        }
                    }
                    // In the zero case the data is saved as Mid with DataValid 0 and without
                    // validation. The user is told to switch to manual splitting, and the method
                    // returns before the split.
                    if (yearZero)
                    {
                        //重新加载数据
                        dataSet = viewModel.AchieveDataSet();
                        dataState = JTableContext.Instance.DataState;
                        dataState.NullDescription = string.Empty;
                        dataState.State = (sbyte)FileState.Mid;
                        dataState.DataValid = 0;
                        Save(dataSet);
                        System.Windows.MessageBox.Show("年初年末学生数为零，需要转成手动拆分", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        return;
                    }
                    useLastYearData = Split(); //按比例拆分
                }
                else //按报表拆分
                {
                    // The report split first requires that all split schools share the same
                    // revenue-versus-expense direction.
                    if (!ValidateJYSRAndJYZC())
                    {
                        System.Windows.MessageBox.Show("拆分学校经营收入应都大于等于经营支出，或都小于经营支出！", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        return;
                    }
                    useLastYearData = Split();
                }
            }
            // The dataset is fetched again after any split, because Split re-renders every table
            // and the old copy predates that.
            dataSet = viewModel.AchieveDataSet();
            dataState = JTableContext.Instance.DataState;
            dataState.NullDescription = string.Empty;
            bool validated = Vaildate(dataSet);
            // Valid with DataValid 1 needs both a passed validation and a usable split result.
            // Anything else is saved as Mid with DataValid 0.
            if (validated && useLastYearData != false)
            {
                dataState.State = (sbyte)FileState.Valid;
                dataState.DataValid = 1;
            }
            else
            {
                dataState.State = (sbyte)FileState.Mid;
                dataState.DataValid = 0;
            }
            // On a failed save, Save(DataSet) has already shown its message, so nothing more is
            // reported.
            if (!Save(dataSet)) return;
            string errorColumnName = string.Empty;
            if (validated)
            {
                if (useLastYearData)
                {
                    // Even after validation passes, a non-empty error column name downgrades the
                    // state to Mid. Only the data state is saved again, and the user gets a
                    // split-imbalance message.
                    errorColumnName = viewModel.GetErrorColumnName();
                    if (string.IsNullOrEmpty(errorColumnName))
                        System.Windows.MessageBox.Show("校验并保存完成", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    else
                    {
                        dataState.State = (sbyte)FileState.Mid;
                        dataState.DataValid = 0;
                        JTableContext.Instance.DataAchieve.Save(viewModel.DataState);
                        System.Windows.MessageBox.Show("拆分数据不平,请联系开发商!", "提示", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    }
                }
            }
            // Validation passed but the split did not. Data stays temporary, and the message
            // mentions manual splitting only when a split mode is set.
            if (validated && useLastYearData == false)
            {
                if (JTableContext.Instance.DataState.ZXXCFMode > 0)
                {
                    System.Windows.MessageBox.Show("通过校验,但数据无法通过拆分校验,数据为临时,年初,年末学生数为零需要转为手动拆分", "提示", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Asterisk);

                }
                else
                {
                    System.Windows.MessageBox.Show("通过校验,但数据无法通过拆分校验,数据为临时", "提示", System.Windows.MessageBoxButton.OK,
System.Windows.MessageBoxImage.Asterisk);

                }

            }
        }

        /// <summary>
        /// 校验各拆分学校经营收入与经营支出的大小关系是否一致
        /// </summary>
        /// <returns></returns>
        bool ValidateJYSRAndJYZC()
        {
            // Compares j2_2 and j2_3 row by row, assuming both tables share row order, and checks
            // each adjacent pair of rows. It returns false when both rows have a non-zero
            // revenue-minus-expense difference and the signs differ. For example, differences 5
            // and -3 fail, while 0 and -3 pass. With zero or one row it returns true.
            var dataSet = viewModel.AchieveDataSet();
            var jysr_biaozhou = dataSet.Tables["j2_2"];
            var jyzc_biaozhou = dataSet.Tables["j2_3"];
            for (int i = 1; i < jysr_biaozhou.Rows.Count; i++)
            {
                double jysrBZBn = jysr_biaozhou.Achieve<double>(i - 1, "j_bnsr_jyyssr");
                double jyzcBZ = jyzc_biaozhou.Achieve<double>(i - 1, "j_hj_jyzc");
                double nowjysrBZBn = jysr_biaozhou.Achieve<double>(i, "j_bnsr_jyyssr");
                double nowjyzcBZ = jyzc_biaozhou.Achieve<double>(i, "j_hj_jyzc");

                if (((jysrBZBn - jyzcBZ >= 0) != (nowjysrBZBn - nowjyzcBZ) >= 0 && (jysrBZBn - jyzcBZ) != 0 && (nowjysrBZBn - nowjyzcBZ) != 0))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Persists every distinct DataTableName from ReporterSetting.Tables together with
        /// viewModel.DataState. Dirty flags are cleared only after a successful save.
        /// </summary>
        bool Save(DataSet ds)
        {
            string[] tableNames = JTableContext.Instance.ReporterSetting.Tables.Select(iterator => iterator.DataTableName).Distinct().ToArray();
            bool saved = JTableContext.Instance.DataAchieve.Save(viewModel.DataState, tableNames, ds);
            if (!saved)
            {
                System.Windows.MessageBox.Show("保存数据出现错误，请查看日志");
                return false;
            }
            // For non-SQLite databases with an edited selected table, DataState.Instance.jbEdit()
            // is also called.
            if (UserContext.Instance.DataBaseOption != DataBaseOptions.SQLiteDB && viewModel.SelectedJTable != null && viewModel.SelectedJTable.IsDirty)
            {
                DataState.Instance.jbEdit();
            }
            ClearDirty();
            return true;
        }

        /// <summary>
        /// Runs the splitter over the current data with the TempFile Key1 mappings, then re-renders
        /// every table. Its boolean result is what Save treats as split data being usable.
        /// </summary>
        bool Split()
        {
            var datas = viewModel.AchieveData();
            var modelMappings = JTableContext.Instance.TempFile.Select(itor => itor.Value.Key1).ToList();
            // Earlier split values are cleared first, so Spliter starts from an empty
            // SettingValues collection.
            if (JTableContext.Instance.Setting.SettingValues.Count > 0)
            {
                JTableContext.Instance.Setting.SettingValues.Clear();
            }
            var res = jtableCollection.Spliter(JTableContext.Instance.ReporterSetting, JTableContext.Instance.Setting, JTableContext.Instance.DataState, modelMappings, datas);
            UIElementCollection jTables = viewModel.JTables();
            for (int i = 0; i < jTables.Count; i++)
            {
                ((IJTableBase)jTables[i]).RerenderDataToView();
            }
            return res;
        }
        #endregion

        #region Vaildate
        /// <returns>true表示校验通过，false表示校验有问题</returns>
        bool Vaildate(DataSet ds)
        {
            // Marks all formulas as runnable before validating. The engine then gets last-year
            // data only when the setting file exists, the comparer supplies a setting, and
            // LastDataBase is non-empty and not the literal "无上年账套".
            JTableFormulaQueue.Instance.SetAllCanRun();
            JTableValidate validateEngine = new JTableValidate();
            var result = false;

            #region  上年数据校验
            ModelComparedSetting modelComparedSetting = null;
            if (JTableDataComparer != null)
            {
                modelComparedSetting = JTableDataComparer.GetModelComparedSetting();
            }
            if (setting_jbdbyy.Instance.Havesetting_jbdbyyFile && modelComparedSetting != null && !string.IsNullOrEmpty(modelComparedSetting.LastDataBase) && modelComparedSetting.LastDataBase != "无上年账套")
            {
                // Last-year data is queried by the first table's name and the current DWDM and
                // XXLBDM.
                DataSet data = setting_jbdbyy.Instance.GetLastSql(ds.Tables[0].TableName, JTableContext.Instance.Setting.DWDM,
                JTableContext.Instance.Setting.XXLBDM, modelComparedSetting);
                if (data != null)
                {
                    if (DataBaseHelper.Manager.DataBaseOption == DataBaseOptions.SQLiteDB)
                    {
                        // A configured last-year file that no longer exists returns false straight
                        // away. In that case VaildInfoShow and RemoveFTableData are not run.
                        if (!string.IsNullOrEmpty(modelComparedSetting.LastDataFile) && !File.Exists(modelComparedSetting.LastDataFile))
                        {
                            MessageBox.Show($"上年数据包文件:{modelComparedSetting.LastDataFile} 不存在，请重新“对比设置”！", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            return false;
                        }
                        // An empty first result table triggers an import of the last-year package,
                        // and then the query is repeated.
                        if (data.Tables.Count > 0 && data.Tables[0].Rows.Count == 0)
                        {
                            //加载上年数据包
                            InsertSqliteLastYearData(modelComparedSetting);

                            data = setting_jbdbyy.Instance.GetLastSql(ds.Tables[0].TableName, JTableContext.Instance.Setting.DWDM, JTableContext.Instance.Setting.XXLBDM, modelComparedSetting);
                        }
                    }
                    // The last argument is ZXXCFMode + 1 in every engine call.
                    result = validateEngine.ValidateAndSaveModelValidtipList(ds, data, JTableContext.Instance.Setting, JTableContext.Instance.DataState.ZXXCFMode + 1);
                }
                else
                {
                    result = validateEngine.ValidateAndSaveModelValidtipList(ds, JTableContext.Instance.Setting, JTableContext.Instance.DataState.ZXXCFMode + 1);
                }
            }
            else
            {
                result = validateEngine.ValidateAndSaveModelValidtipList(ds, JTableContext.Instance.Setting, JTableContext.Instance.DataState.ZXXCFMode + 1);
            }
            #endregion  上年数据校验

            // Engine data for this DWDM is removed after each validation run. A failed result
            // raises the validation info event.
            validateEngine.RemoveFTableData(JTableContext.Instance.Setting.DWDM);
            if (!result)
            {
                VaildInfoShow();
            }
            return result;

        }

        /// <summary>
        /// Imports the last-year package into SQLite. It only acts for SQLite with a LastDataFile
        /// set, and only when the first verified package is from CurrentYear - 1 and its XXDM
        /// matches the account's DWDM.
        /// </summary>
        void InsertSqliteLastYearData(ModelComparedSetting modelComparedSetting)
        {
            if (DataBaseHelper.Manager.DataBaseOption != DataBaseOptions.SQLiteDB)
            {
                return;
            }
            if (modelComparedSetting == null || string.IsNullOrEmpty(modelComparedSetting.LastDataFile))
            {
                return;
            }
            //获取包信息
            var infos = ZipFileModel.VerifySBZip(new[] { modelComparedSetting.LastDataFile }, UserContext.Instance.Account.DQDM);
            if (infos.Count <= 0)
            {
                return;
            }
            if (infos[0].Year == (UserContext.Instance.CurrentYear - 1).ToString() && infos[0].XXDM == UserContext.Instance.Account.DWDM)
            {
                var transInfo = infos[0];
                JTableExport export = null;
                try
                {
                    export = new JTableExport(true, false, null);
                    // A failed folder cleanup throws into the catch below, so the import is
                    // skipped and the error is only logged.
                    if (!export.DeleteFolder())
                    {
                        transInfo.ErrorInfo = "打包前的文件清理时出现异常";
                        throw new Exception(transInfo.ErrorInfo);
                    }
                    string zxxdbFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datalastyear.db3");
                    // The connection is pointed temporarily at datalastyear.db3 in the application
                    // base directory while the package is imported.
                    Beldevo.Year_2020_Rep.DataAccess.ConnectionManager.Instance.SetConnectionString(string.Format("Data Source={0};New=True;Pooling=true;FailIfMissing=false", zxxdbFile));
                    export.ImportData(transInfo.ZipPath, true, (int)UserContext.Instance.Account.Type, DataBaseHelper.DBDataName);
                }
                catch (Exception ex)
                {
                    log.Debug(ex);
                }
                finally
                {
                    // Always restores the connection to the account's {DWDM}_{CurrentYear}.db3
                    // file, whether the import succeeded or failed.
                    Beldevo.Year_2020_Rep.DataAccess.ConnectionManager.Instance.SetConnectionString(string.Format("Data Source={0};New=True;Pooling=true;FailIfMissing=false", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("{0}_{1}.db3", UserContext.Instance.Account.DWDM, UserContext.Instance.CurrentYear))));
                }
            }
        }

        /// <summary>
        /// Raises OnVaildInfoShowHandler, when subscribed, with the current Setting and DataState.
        /// </summary>
        void VaildInfoShow()
        {
            if (OnVaildInfoShowHandler != null)
            {
                OnVaildInfoShowHandler(this, new VaildInfoEventArgs
                {
                    Setting = JTableContext.Instance.Setting,
                    DataState = JTableContext.Instance.DataState
                });
            }
        }
        #endregion

        #region AllZero
        /// <summary>
        /// Returns true only when every rendered table's DataTableName starts with j1 or j2 and
        /// every JTable, including JTables inside spliters, reports IsAllZero. An empty collection
        /// returns true.
        /// </summary>
        bool ValidateAllZero()
        {
            bool allZero = true;
            UIElementCollection jTables = viewModel.JTables();
            for (int i = 0; i < jTables.Count; i++)
            {
                IJTableBase jTable = jTables[i] as IJTableBase;
                // Any table outside the j1/j2 families makes the result false at once, whatever
                // the other tables hold.
                if (jTable.Setting.DataTableName.StartsWith("j1") || jTable.Setting.DataTableName.StartsWith("j2"))
                {
                    if (jTable is JTable)
                    {
                        allZero = allZero && ((JTable)jTable).IsAllZero;
                    }
                    else if (jTable is JTableSpliter)
                    {
                        UIElementCollection splitTables = ((JTableSpliter)jTable).AchieveJTables();
                        for (int j = 0; j < splitTables.Count; j++)
                        {
                            // Children of a spliter that are not JTable are ignored and do not
                            // affect the result.
                            if (splitTables[j] is JTable)
                            {
                                allZero = allZero && ((JTable)splitTables[j]).IsAllZero;
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
            }
            return allZero;
        }
        #endregion
    }
}
