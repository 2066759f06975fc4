/*
 * The partial class handles the report editor's UI events and its load, import and save steps,
 * with the report tables held by the view model and the shared JTableContext singleton. Load picks
 * the reporter definition, gets or creates the unit's data state, builds the tables in InitView
 * and fills them in InitData. Tree helpers walk TreeView containers to find the nodes that clicks
 * arrive from. Cell selection sets the read/write label. Budget import reads an Excel workbook and
 * runs a cached formula engine over every table. Loaded records backup formulas and clears dirty
 * flags, and Unloaded offers a temporary save before it detaches its handlers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLib.jsdr;
using Beldevo.Year_2020_Rep.JTableLibCollection;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Beldevo.Year_2020_Rep.Unity;
using GemBox.Spreadsheet;
using GrapeCity.Windows.SpreadSheet.Data;
using log4net;
using Microsoft.Win32;
namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// JTableView.xaml 的交互逻辑
    /// </summary>
    public partial class JTableView : UserControl
    {
        /// <summary>
        /// 针对从单位填报跳到该链接上
        /// </summary>
        /// <param name="generator"></param>
        /// <param name="items"></param>
        /// <param name="actionHandler"></param>

        private void FindTreeViewItem(ItemContainerGenerator generator, System.Collections.ObjectModel.ObservableCollection<JTableNode> items,
           Action<TreeViewItem, JTableNode> actionHandler)
        {
            
            // Any remembered cell selection is cleared on entry, and again on each recursive
            // level.
            currentCellArgs = null;

            // Null input ends this branch of the walk, so a leaf node whose ItemsSource is not an
            // ObservableCollection<JTableNode> stops the recursion here.
            if (generator == null || items == null)
            {
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                // The container can be null when it has not been generated yet, and the handler
                // still receives it, so handlers must accept a null TreeViewItem.
                TreeViewItem tvi = generator.ContainerFromItem(item) as TreeViewItem;

                if (actionHandler != null)
                {
                    actionHandler(tvi, item);
                }

                if (tvi != null)
                {
                    // Children of a collapsed or unrealised item have no containers until layout
                    // runs, and without this ContainerFromItem would return null for every child.
                    if (tvi.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        tvi.UpdateLayout();
                    }
                    // The walk is depth-first: each node gets its handler call before its own
                    // children are visited, and only then does the loop move to its next sibling.
                    FindTreeViewItem(tvi.ItemContainerGenerator, tvi.ItemsSource as System.Collections.ObjectModel.ObservableCollection<JTableNode>,
                                            actionHandler);
                }
            }
        }
        /// <summary>
        /// 制定递归父类菜单。
        /// </summary>
        /// <param name="generator"></param>
        /// <param name="items"></param>
        /// <param name="actionHandler"></param>
        private void FindTreeViewItemUntilSelected(ItemContainerGenerator generator, System.Collections.ObjectModel.ObservableCollection<JTableNode> items,
           Action<TreeViewItem, JTableNode> actionHandler)
        {
            // Same walk as FindTreeViewItem, except that it stops once the handler sets
            // isSelectedTree.
            if (generator == null || items == null)
            {
                return;
            }

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                TreeViewItem tvi = generator.ContainerFromItem(item) as TreeViewItem;

                if (actionHandler != null)
                {
                    actionHandler(tvi, item);
                }
                // 周期单位子级菜单在子级菜单里面查找，父级菜单里面只有一个点击事件
                if (isSelectedTree)
                {
                    return;
                }
                if (tvi != null)
                {
                    if (tvi.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                    {
                        tvi.UpdateLayout();
                    }
                    FindTreeViewItemUntilSelected(tvi.ItemContainerGenerator, tvi.ItemsSource as System.Collections.ObjectModel.ObservableCollection<JTableNode>,
                                            actionHandler);
                }
            }
        }
        /// <summary>
        /// 模型列点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A running comparison is switched off and the original cell data restored first, so
            // the comparison does not carry over to the newly chosen table.
            if (IsOpenContrast)
            {
                restoreOrgData();
                isOpenContrast.IsChecked = false;
            }
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null && fe.Tag != null)
            {
                JTableNode item = fe.Tag as JTableNode;
                if (item != null)
                {
                    // A node whose TagParent is a setting item is a sub-sheet. Its parent becomes
                    // the selection, and the spliter that owns the parent switches to the
                    // sub-sheet's own setting.
                    if (item.TagParent != null && item.TagParent is JTableSettingItem)
                    {
                        viewModel.SelectedSettingItem = item.TagParent as JTableSettingItem;
                        if (item.Tag != null && item.Tag is JTableSettingItem)
                        {
                            var jtables = viewModel.JTables();
                            for (int i = 0; i < jtables.Count; i++)
                            {
                                if (jtables[i] is IJTableBase)
                                {
                                    // Only a JTableSpliter can switch, and a plain JTable with the
                                    // same Setting is skipped. The search stops at the first
                                    // match.
                                    if ((jtables[i] as IJTableBase).Setting == viewModel.SelectedSettingItem && jtables[i] is JTableSpliter)
                                    {
                                        (jtables[i] as JTableSpliter).Switch(item.Tag as JTableSettingItem);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (item.Tag != null && item.Tag is JTableSettingItem)
                    {
                        // A top-level node selects its own setting, and a spliter built on that
                        // setting is switched to it.
                        viewModel.SelectedSettingItem = item.Tag as JTableSettingItem;
                        var jtables = viewModel.JTables();
                        for (int i = 0; i < jtables.Count; i++)
                        {
                            if (jtables[i] is IJTableBase)
                            {
                                if ((jtables[i] as IJTableBase).Setting == viewModel.SelectedSettingItem && jtables[i] is JTableSpliter)
                                {
                                    (jtables[i] as JTableSpliter).Switch(item.Tag as JTableSettingItem);
                                    break;
                                }
                            }
                        }
                    }
                    // The node name is stored even when no setting was matched.
                    JTableContext.Instance.LastSelectedTableName = item.NodeName;
                }
            }
        }


        /// <summary>
        /// 双击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The left column of the split is narrowed to 7 pixels, which mostly hides the tree.
            this.jtable2.ColumnDefinitions[0].Width = new GridLength(7);
        }
        /// <summary>
        /// 加载数据
        /// </summary>
        /// <param name="items"></param>
        /// <param name="setting"></param>
        private void InitData(System.Collections.ObjectModel.ObservableCollection<JTableSettingItem> items, JTableSetting setting)
        {
            // An empty model list means there is nothing to fill. The user gets a message and no
            // data is fetched.
            if (items == null || items.Count == 0)
            {
                MessageBox.Show("填报数据初始化失败");
                return;
            }
            // A data table name can be shared by several report tables, so Distinct makes each
            // table get fetched only once for the unit code DWDM.
            string[] Tables = JTableContext.Instance.ReporterSetting.Tables.Select(iterator => { return iterator.DataTableName; }).Distinct().ToArray();
            DataSet ds = JTableContext.Instance.DataAchieve.Achieve(Tables, setting.DWDM);
            // The fetched DataSet goes into the tables that InitView built, so InitView must run
            // first.
            LoadData(ds, true);
        }

        /// <summary>
        /// 加载模型
        /// </summary>
        /// <param name="items">模型</param>
        /// <param name="setting">学校信息</param>
        private void InitView(System.Collections.ObjectModel.ObservableCollection<JTableSettingItem> items, JTableSetting setting)
        {
            if (items == null || items.Count == 0)
            {
                MessageBox.Show("填报报表列表初始化失败");
                return;
            }

            string[] Tables = JTableContext.Instance.ReporterSetting.Tables.Select(iterator => { return iterator.DataTableName; }).Distinct().ToArray();
            // The comparer is optional. When it is present, it loads its reference data for the
            // same tables before the views are built.
            if (JTableDataComparer != null)
            {
                JTableDataComparer.Load(setting, Tables);
            }

            CreateJTables(items);
        }


        private void Instance_OnCellSelectedHandler(object sender, CellEventArgs e)
        {
            // Only editable data cells go through the full path. A non-data cell, or one whose
            // DataOption is 无法获取, leaves the label unchanged unless the event args are null.
            if (e != null && e.Item != null && e.Item.IsDataCell && e.Item.DataOption != ReadWriteOptions.无法获取)
            {
                //单元格修改时，右侧最新数据刷新频率
                this.currentCellArgs = e;
                // The comparison panel refreshes on each selection while contrast mode is on.
                if (JTableDataComparer != null && IsOpenContrast)
                {
                    setCompareData(e);
                }
                
                // A cell's own read-only option takes priority, and otherwise the per-sheet column
                // rules in IsCellReadOnly decide.
                if (e.Item.DataOption == ReadWriteOptions.只读)
                {
                    viewModel.CellProperty = "只读";
                    viewModel.CellPropertyFontGround = JTableViewViewModel.CellPropertyFontGroundRed;

                }
                else
                {
                    bool isReadOnly = IsCellReadOnly(e.Setting, e.Item.DataColumnName);
                    viewModel.CellProperty = isReadOnly ? "只读" : "读写";
                    viewModel.CellPropertyFontGround = isReadOnly ? JTableViewViewModel.CellPropertyFontGroundRed : JTableViewViewModel.CellPropertyFontGroundBlack;
                }
                ShowCellToolTip(e.Row, e.Column);

            }
            else if (e == null)
            {
                // Null args mean a selection without a data cell, so the tooltip uses the active
                // cell of the selected table and the label shows the cell as neither readable nor
                // writable.
                ShowCellToolTip(viewModel.SelectedJTable.ActiveSheet.ActiveCell.Row.Index, viewModel.SelectedJTable.ActiveSheet.ActiveCell.Column.Index);
                viewModel.CellProperty = "不可读写";
                viewModel.CellPropertyFontGround = JTableViewViewModel.CellPropertyFontGroundRed;
            }

        }

        /// <summary>
        /// Setting is used without a null check. Column names are compared exactly, with case
        /// counted.
        /// </summary>
        public bool IsCellReadOnly(JTableSettingItem Setting, string columnName)
        {
            // For sheet j2_1, category 412 locks six columns and 414 locks six others. Category
            // 415 locks nothing and falls through to the final false, and any other category locks
            // all eighteen columns. For example, 412 with "j_sl_ncxx" gives true, while 414 with
            // "j_sl_ncxx" gives false.
            if (Setting.Sign == "j2_1")
            {
                if(Setting.zxxcfxxlb == 412)
                {
                    List<string> lstRule = new List<string>() { "j_sl_ncxx", "j_sl_ncxxsbjd", "j_sl_ncxxjsxs", "j_sl_nmxx", "j_sl_nmxxsbjd", "j_sl_nmxxjsxs" };
                    return lstRule.Contains(columnName);
                }
                else if (Setting.zxxcfxxlb == 414)
                {
                    List<string> lstRule = new List<string>() { "j_sl_ncgz", "j_sl_ncgzsbjd", "j_sl_ncgzjsxs", "j_sl_nmgz", "j_sl_nmgzsbjd", "j_sl_nmgzjsxs" };
                    return lstRule.Contains(columnName);
                }
                else if (Setting.zxxcfxxlb != 412 && Setting.zxxcfxxlb != 414 && Setting.zxxcfxxlb != 415)
                {
                    List<string> lstRule = new List<string>() { "j_sl_ncgz", "j_sl_nccz", "j_sl_ncxx", "j_sl_ncgzsbjd", "j_sl_ncczsbjd", "j_sl_ncxxsbjd", "j_sl_ncgzjsxs", "j_sl_ncczjsxs", "j_sl_ncxxjsxs", "j_sl_nmgz", "j_sl_nmcz", "j_sl_nmxx", "j_sl_nmgzsbjd", "j_sl_nmczsbjd", "j_sl_nmxxsbjd", "j_sl_nmgzjsxs", "j_sl_nmczjsxs", "j_sl_nmxxjsxs" };
                    return lstRule.Contains(columnName);
                }
            }

            // For sheet j2_2 the two columns are locked unless XXLBDM is 8 and LSGXDM is 11, 12,
            // 21 or 22. For example, XXLBDM 8 with LSGXDM 21 leaves them editable, and XXLBDM 8
            // with LSGXDM 30 locks them.
            List<int> conditionList = new List<int>() { 11, 12, 21, 22 };
            if (Setting.Sign == "j2_2")
            {
                if (Setting.XXLBDM != 8 || !conditionList.Contains(Setting.LSGXDM))
                {
                    List<string> lstRule = new List<string>() { "j_bnsr_gbyeybyf", "j_bnsr_gbyeyzsf" };
                    return lstRule.Contains(columnName);
                }
            }

            return false;
        }

        private void Instance_OnReporterInfoWillChangeHandler(object sender, ReporterInfoChangeEventArgs e)
        {
            if (e != null)
            {
                // A new floating editor is built for each event and filled with the contact fields
                // from the args.
                ReporterFloating = new JTableReporterFloating(e);
                ReporterFloating.FZR = e.fzr;
                ReporterFloating.TBR = e.tbr;
                ReporterFloating.LXFS = e.lxfs;
                ReporterFloating.TBRQ = e.tbrq;
                // The tooltip toggle is saved and then turned off and disabled while the popup is
                // shown. ReporterFloating_hidWid puts it back.
                backTooltipState = TooltipChecked;
                TooltipChecked = false;
                tooltipChecked.IsEnabled = false;
                // The handler unsubscribes itself when it runs, so each editor restores the
                // tooltip state at most once.
                ReporterFloating.hidWid += ReporterFloating_hidWid;
                popup.Child = ReporterFloating;
                popup.Visibility = Visibility.Visible;
            }
        }

        private void ReporterFloating_hidWid()
        {
            // The handler detaches first so this editor cannot trigger the restore twice.
            ReporterFloating.hidWid -= ReporterFloating_hidWid;
            tooltipChecked.IsEnabled = true;
            TooltipChecked = backTooltipState;
        }
        /// <summary>
        /// 决算导入
        /// </summary>
        private void jsdr()
        {
            JTable table = viewModel.SelectedJTable;
            if (table != null && table.Setting != null)
            {
                // A unit code whose trimmed value ends in an uppercase X counts as a virtual
                // school, for example "12345X", and import is refused for it.
                Regex virtualSchoolPattern = new Regex("[X]$");
                if (virtualSchoolPattern.IsMatch(table.Setting.DWDM.Trim()))
                {
                    MessageBox.Show(Application.Current.MainWindow, "虚设学校，不能导入决算数据!", "提示", MessageBoxButton.OK);
                    return;
                }
            }
            string message = "请确认是否勾选“自动合计”！\n若勾选“自动合计”，系统将根据导入的决算分项数自动计算合计。";
            YesNoDialog confirmDialog = new YesNoDialog(message, "决算导入", "继续导入", "取消");

            confirmDialog.Owner = Application.Current.MainWindow;
            confirmDialog.RadioButtonCheckedHanlder += confirmDialog_RadioButtonCheckedHanlder;
            // The dialog's initial mode is taken here, and the radio handler updates isStandalone
            // while the dialog is open.
            this.isStandalone = confirmDialog.IsSigle;
            if (confirmDialog.ShowDialog().Value)
            {
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.CheckFileExists = true;
                dialog.Multiselect = false;
                dialog.Title = "选择Excel文件以导入数据";
                dialog.Filter = "Excel文件|*.xls;*.xlsx";
                if (dialog.ShowDialog().Value)
                {
                    // Import covers every table at once, and each spliter is flattened into its
                    // sub-tables.
                    IList<JTable> jtables = new List<JTable>();
                    foreach (var item in viewModel.JTables())
                    {
                        if (item is JTable)
                        {
                            jtables.Add(item as JTable);
                        }
                        else if (item is JTableSpliter)
                        {
                            JTableSpliter spliter = item as JTableSpliter;
                            foreach (var jtable in spliter.AchieveJTables())
                            {
                                jtables.Add(jtable as JTable);
                            }
                        }
                    }

                    string file = string.Empty;
                    try
                    {
                        using (var input = dialog.OpenFile())
                        {
                            string extension = Path.GetExtension(dialog.SafeFileName).ToLower();
                            ExcelFile js = null;
                            // The loader is chosen by extension, compared in lower case. Any other
                            // extension leaves js null.
                            switch (extension)
                            {
                                case ".xls":
                                    js = ExcelFile.Load(input, LoadOptions.XlsDefault);
                                    break;
                                case ".xlsx":
                                    js = ExcelFile.Load(input, LoadOptions.XlsxDefault);
                                    break;
                            }

                            JSDRLine.Instance.IsGX = _IsGx;
                            // Network mode is the inverse of the standalone choice from the
                            // dialog.
                            JSDRLine.Instance.IsNetworkVersion = !isStandalone;
                            JSDRLine.Instance.InitialDataFromJs(js);
                            if (_IsGx)
                            {
                                //加载公式引擎;
                                if (importgx == null)
                                {
                                    file = Path.Combine(UserContext.Instance.CurrentYearConfigPath, "jsdr", "setting_jsdrgxformal.xlsx");
                                    importgx = new JTableLib.jsdr.JSDR(file, js);
                                }
                                importgx.Import(js, jtables);
                            }
                            else
                            {
                                //加载公式引擎;
                                if (import == null)
                                {
                                    file = Path.Combine(UserContext.Instance.CurrentYearConfigPath, "jsdr", "setting_jsdrformal.xlsx");
                                    import = new JTableLib.jsdr.JSDR(file, js);
                                }
                                import.Import(js, jtables);
                            }
                        }
                        MessageBox.Show("数据导入完成。但有部分数据尚无法从决算中获得，需从会计账等其他渠道收集。故在导入后必须仔细检查各项数据，不要遗漏，并保证填报的完整和准确。");
                    }
                    catch (IOException ex)
                    {
                        // After a failure the mode goes back to standalone.
                        isStandalone = true;
                        MessageBox.Show("打开文件失败.\n" + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex.Message);
                        isStandalone = true;
                        MessageBox.Show("决算导入文件不匹配!");
                    }
                    finally
                    {
                        // file is set only on the call that built an engine. The formula workbook
                        // is deleted once the engine has loaded it, and later calls reuse the
                        // cached engine without the file.
                        if (!string.IsNullOrEmpty(file))
                        {
                            if (System.IO.File.Exists(file))
                            {
                                System.IO.File.Delete(file); //公式引擎初始化之后
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps isStandalone in step with the radio choice in the import confirmation dialog.
        /// </summary>
        private void confirmDialog_RadioButtonCheckedHanlder(bool standalone)
        {
            isStandalone = standalone;
        }

        private void jtableSpliter_OnGCJFDeleteHandler(object sender, GJCFDeleteEventArgs e)
        {
            // Passes the deleted item's category, region code and affiliation code through to
            // DeleteGJCFGroup.
            DeleteGJCFGroup(e.Item.zxxcfxxlb, e.Item.SourceDQDM, e.Item.SourceLSGXDM);
        }
        /// <summary>
        /// Ctrl+Alt+D 切换隐藏按钮区的显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JTableView_KeyDown(object sender, KeyEventArgs e)
        {
            // The left-side Ctrl and Alt keys and D must all be held down. The right-side
            // modifiers do not trigger it.
            if (e.KeyboardDevice.IsKeyDown(Key.LeftCtrl) &&
                e.KeyboardDevice.IsKeyDown(Key.LeftAlt) &&
                e.KeyboardDevice.IsKeyDown(Key.D))
            {
                hiddenCmd.Visibility = hiddenCmd.Visibility == Visibility.Collapsed
                                                    ? Visibility.Visible 
                                                    : Visibility.Collapsed;
            }
        }
        private void JTableView_Loaded(object sender, RoutedEventArgs e)
        {

            // backFormula is rebuilt on each load so that formulas from an earlier selection do
            // not remain.
            backFormula.Clear();
            SetJSDRButtonVisible();
            if (viewModel.SelectedJTable != null && viewModel.SelectedJTable.Mapping != null)
            {
                for (int i = 0; i < viewModel.SelectedJTable.Mapping.Items.Count; i++)
                {
                    ModelJTableMappingItem mappingItem = viewModel.SelectedJTable.Mapping.Items[i];
                    // Only mapping items whose OrgPosition has 1 in its second slot are backed up.
                    // Each stores the current formula of its Excel cell under OrgPos.
                    if (mappingItem.OrgPosition != null && mappingItem.OrgPosition[1] == 1)
                    {
                        // Dictionary.Add throws if two mapping items share an OrgPos.
                        backFormula.Add(mappingItem.OrgPos, viewModel.SelectedJTable.ActiveSheet.Cells[mappingItem.ExcelPosition[0], mappingItem.ExcelPosition[1]].Formula);
                    }
                }

            }
            // Dirty flags set while the tables were loaded are cleared so that loading alone does
            // not prompt a save on unload.
            ClearDirty();
            // When no comparison setting exists yet and a listener is attached, the listener is
            // asked for one and button actions are turned off.
            if (UserContext.Instance.ComparSetting == null && OnDataCompareSettingHandler != null)
            {
                ButtonAction = false;
                OnDataCompareSettingHandler(this, JTableContext.Instance.Setting);
            }
        }
        /// <summary>
        /// 设置决算导入是否可见
        /// </summary>
        private void SetJSDRButtonVisible()
        {
            // The spreadsheet library's license has to be set before ExcelFile.Load is called.
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            // The workbook lists, one per row in the first column, the region code prefixes for
            // which budget import is hidden.
            ExcelFile js = ExcelFile.Load(Path.Combine(UserContext.Instance.CurrentYearConfigPath, "jsdr", "setting_jsdrvisible.xlsx"));
            bool isTitleRow = true;
            foreach (var row in js.Worksheets[0].Rows)
            {
                //首行为标题
                if (isTitleRow)
                {
                    isTitleRow = false;
                    continue;
                }
                // Rows with an empty first cell are skipped.
                if(row.Cells[0].Value != null)
                {
                    string Prefix = row.Cells[0].Value.ToString();
                    // Matching is by prefix on DQDM. For example, prefix "11" hides the button for
                    // "110105". A prefix longer than DQDM cannot match, and DQDM must have at
                    // least two characters.
                    if (viewModel != null && viewModel.SelectedSettingItem != null && viewModel.SelectedSettingItem.DQDM.Length >= 2 && viewModel.SelectedSettingItem.DQDM.Length >= Prefix.Length && viewModel.SelectedSettingItem.DQDM.Substring(0, Prefix.Length) == Prefix)
                    {
                        // This method only hides the button. It never sets JSDRVisible back to
                        // true, so the first matching row decides.
                        viewModel.JSDRVisible = false;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 清除脏表标识
        /// </summary>
        public void ClearDirty()
        {
            // Both stand-alone tables and each sub-table of a spliter are reset.
            var items = viewModel.JTables();
            foreach (var item in items)
            {
                if (item is JTable)
                {
                    JTable table = item as JTable;
                    table.IsDirty = false;
                }
                else if (item is JTableSpliter)
                {
                    var splitTables = (item as JTableSpliter).AchieveJTables();
                    foreach (var splitTable in splitTables)
                    {
                        JTable table = splitTable as JTable;
                        table.IsDirty = false;
                    }
                }
            }
        }

        private void JTableView_Unloaded(object sender, RoutedEventArgs e)
        {

            // The save prompt runs before any handlers are detached, so a temporary save still has
            // a working view model.
            CheckDirty();

            // Each subscription made for this view is removed, including this handler, so a
            // control that is unloaded stops reacting to the shared context's events.
            JTableContext.Instance.OnReporterInfoWillChangeHandler -= Instance_OnReporterInfoWillChangeHandler;
            JTableContext.Instance.OnCellSelectedHandler -= Instance_OnCellSelectedHandler;
            viewModel.OnJTableSettingItemChangedHandler -= viewModel_OnJTableSettingItemChangedHandler;
            viewModel.PropertyChanged -= viewModel_PropertyChanged;
            this.KeyDown -= JTableView_KeyDown;
            this.Loaded -= JTableView_Loaded;
            this.Unloaded -= JTableView_Unloaded;
        }

        public void CheckDirty()
        {
            // The user is asked at most once. The first dirty table, whether stand-alone or inside
            // a spliter, prompts the user and ends the check.
            var items = viewModel.JTables();
            foreach (var item in items)
            {
                if (item is JTable)
                {
                    JTable table = item as JTable;
                    if (!table.IsDirty)
                    {
                        continue;
                    }
                    // Yes runs the saveTemp command, and No leaves the changes unsaved.
                    MessageBoxResult dr = MessageBox.Show("数据有更改，是否临时保存？", "临时保存", MessageBoxButton.YesNo);
                    if (dr == MessageBoxResult.Yes)
                    {
                        this.CommandStringArgExecute("saveTemp");
                    }
                    break;
                }
                else if (item is JTableSpliter)
                {
                    var splitTables = (item as JTableSpliter).AchieveJTables();
                    foreach (var splitTable in splitTables)
                    {
                        JTable table = splitTable as JTable;
                        if (table.IsDirty)
                        {
                            MessageBoxResult dr = MessageBox.Show("数据有更改，是否临时保存？", "临时保存", MessageBoxButton.YesNo);
                            if (dr == MessageBoxResult.Yes)
                            {
                                this.CommandStringArgExecute("saveTemp");
                            }
                            return;
                        }
                    }
                }
            }
        }

        private void Load(JTableLibUnity.Reporters reporter, JTableSetting setting)
        {
            // The lookup button for merged schools is shown only when ZXXLB equals 1.
            this.viewModel.DBReasonBtnVisible = false;
            this.viewModel.LookupMergedSchoolBtnVisible = setting.ZXXLB == 1;
            // District and city sheet 1 use the administrative account type and show the GJCF
            // button. Every other reporter uses the accounting type and hides it.
            switch (reporter)
            {
                case JTableLibUnity.Reporters.区县表1:
                case JTableLibUnity.Reporters.市级表1:
                    viewModel.AccountTypeOption = AccountTypeOptions.行政;
                    this.viewModel.GJCFBtnVisible = true;
                    break;
                default:
                    viewModel.AccountTypeOption = AccountTypeOptions.会计;
                    this.viewModel.GJCFBtnVisible = false;
                    break;
            }
            ModelReporterConfig reporterConfig = ReporterConfigratrue.ReadReport(JTableContext.Instance.JTableReprotXMLPath());
            // If the configuration has no reporter with this sign, loading stops before any
            // context state changes.
            ModelReporter reporterItem = reporterConfig.Reporters.Find(item => item.Sign == reporter);
            if (reporterItem == null)
            {
                MessageBox.Show("该单位没有可以填报的基表");
                return;
            }
            JTableContext.Instance.ReporterSetting = reporterItem;
            JTableContext.Instance.DataState = JTableContext.Instance.DataAchieve.AchieveDataState(setting.DWDM);
            // A unit with no stored state gets a fresh one with a Mid file state, data marked not
            // valid and the current version. An existing state only has its region code and
            // version refreshed.
            if (JTableContext.Instance.DataState == null)
            {
                JTableContext.Instance.DataState = new ModelJTableDataState()
                {
                    DWDM = setting.DWDM,
                    DQDM = setting.DQDM,
                    DWOption = (sbyte)viewModel.AccountTypeOption,
                    DataValid = 0,
                    State = (sbyte)FileState.Mid,
                    NullDescription = string.Empty,
                    UpdateTime = DateTime.Now,
                    Version = UserContext.Instance.Version
                };
            }
            else
            {
                JTableContext.Instance.DataState.DQDM = setting.DQDM;
                JTableContext.Instance.DataState.Version = UserContext.Instance.Version;
            }

            //后台填报
            if (BackGroundMode)
                JTableContext.Instance.DataState.ZXXCFMode = (sbyte)ZXXCFMODEEnum.XX;

            // The table models are built from the reporter, the unit setting and the data state,
            // so the data state must be settled before this call.
            var modelItems = jtableCollection.Get(JTableContext.Instance.ReporterSetting, setting, JTableContext.Instance.DataState);
            viewModel.DataState = JTableContext.Instance.DataState;
            // Budget import is disabled in ZXX mode and enabled in every other mode.
            if (viewModel.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.ZXX)
            {
                IsJsdrEnable = false;
            }
            else
            {
                IsJsdrEnable = true;
            }
            // The views must exist before data is loaded into them.
            InitView(modelItems, setting);
            InitData(modelItems, setting);
        }

        private bool OnlySave()
        {
            try
            {
                // Each plain save marks the data as an intermediate, unvalidated state before the
                // dataset is gathered.
                viewModel.DataState.State = (sbyte)FileState.Mid;
                viewModel.DataState.DataValid = 0;
                DataSet result = viewModel.AchieveDataSet();
                return Save(result);
            }
            catch (Exception ex)
            {
                log.Error("OnlySave Error", ex);
                MessageBox.Show("保存数据出现错误，请查看日志");
                return false;
            }
        }
    }
}
