/*
 * Adds the year-over-year contrast overlay and related table-tree handling to the JTableView
 * spreadsheet control. When contrast mode is on, setCompareData copies the original cells of two
 * sheet columns into orgDataList. It then widens those columns and fills them with last-year
 * values and percentage changes, and JTableCellValueChangedHandler keeps the change column current
 * as cells are edited. restoreOrgData puts the copied cells, widths and state back. FinalAccount
 * calls restoreOrgData first, then either freezes mapped formulas into plain text or restores them
 * from backFormula. Other handlers keep the tree2 selection in step with the view model, and
 * ValidateAllFENZero flags matching income and expense sub-tables that are all zero.
 */
namespace Beldevo.Year_2020_Rep.JTableLib
{
    using Beldevo.Year_2020_Rep.JTableLib.Common;
    using Beldevo.Year_2020_Rep.JTableLib.jsdr;
    using Beldevo.Year_2020_Rep.JTableLibUnity;
    using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
    using Beldevo.Year_2020_Rep.Model;
    using Beldevo.Year_2020_Rep.Unity;
    using GemBox.Spreadsheet;
    using GrapeCity.Windows.SpreadSheet.Data;
    using Microsoft.Win32;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Baml2006;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;

    public partial class JTableView : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so one value is shared by every JTableView instance in the process.
        /// </summary>
        private static JSDR import = null;
        private static JSDR importgx = null;
        /// <summary>
        /// DWDM of the last table whose mapped formulas FinalAccount visited. Shared by all
        /// instances, so a later FinalAccount can see that a different unit is selected and start a
        /// fresh backFormula.
        /// </summary>
        private static string backFormulaDWDM = string.Empty;

        /// <summary>
        /// Raised for INotifyPropertyChanged bindings; this part of the class does not raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns true and shows a message only when a zero income sub-table and a zero expense
        /// sub-table form a pair. It returns false, with no message, as soon as any top-level
        /// table's DataTableName does not start with "j1" or "j2", so a mixed table set is never
        /// checked.
        /// </summary>
        private bool ValidateAllFENZero()
        {
            List<JTableSettingItem> zeroIncomeSettings = new List<JTableSettingItem>();
            List<JTableSettingItem> zeroExpenseSettings = new List<JTableSettingItem>();
            UIElementCollection children = this.viewModel.JTables();
            int j = 0;
            while (j < children.Count)
            {
                IJTableBase jtable = children[j] as IJTableBase;
                // Plain JTable children that pass this prefix check add nothing. Only sub-tables
                // inside a JTableSpliter are inspected.
                if (jtable.Setting.DataTableName.StartsWith("j1") || jtable.Setting.DataTableName.StartsWith("j2"))
                {
                    if (jtable is JTableSpliter)
                    {
                        UIElementCollection splitTables = ((JTableSpliter)jtable).AchieveJTables();
                        for (int i = 0; i < splitTables.Count; i++)
                        {
                            // Reset for each sub-table, so a zero result never carries over from
                            // the previous one.
                            bool incomeAllZero = false;
                            bool expenseAllZero = false;
                            if (splitTables[i] is JTable)
                            {
                                IJTableBase splitTable = splitTables[i] as IJTableBase;
                                if (splitTable.Setting.DataTableName.Contains("j1_2f") || splitTable.Setting.DataTableName.Contains("j2_2f"))
                                {
                                    // By operator precedence this is true in three cases: mode XX
                                    // with zxxcfxxlb equal to XXLBDM, mode ZXX with them
                                    // different, or mode NOT. Otherwise IsAllZero is never read
                                    // and the sub-table is treated as non-zero.
                                    if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX && splitTable.Setting.zxxcfxxlb == splitTable.Setting.XXLBDM || (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.ZXX && splitTable.Setting.zxxcfxxlb != splitTable.Setting.XXLBDM || JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.NOT))
                                    {
                                        incomeAllZero = ((JTable)splitTables[i]).IsAllZero;
                                    }
                                    if (incomeAllZero)
                                    {
                                        zeroIncomeSettings.Add(splitTable.Setting);
                                    }
                                }
                                // Checked independently of the j1_2f/j2_2f test above, so a name
                                // containing both markers could land in both lists.
                                if (splitTable.Setting.DataTableName.Contains("j1_3f") || splitTable.Setting.DataTableName.Contains("j2_3f"))
                                {
                                    if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX && splitTable.Setting.zxxcfxxlb == splitTable.Setting.XXLBDM || (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.ZXX && splitTable.Setting.zxxcfxxlb != splitTable.Setting.XXLBDM || JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.NOT))
                                    {
                                        expenseAllZero = ((JTable)splitTables[i]).IsAllZero;
                                    }
                                    if (expenseAllZero)
                                    {
                                        zeroExpenseSettings.Add(splitTable.Setting);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }
                j++;
            }
            // Pairs an income setting with an expense setting whose names match once "收入" (income)
            // and "支出" (expense) are removed. For example, "A收入" and "A支出" both become "A".
            // Settings with a null or empty Name never pair.
            bool pairFound = false;
            JTableSettingItem zeroPairSetting = null;
            foreach (JTableSettingItem itor1 in zeroIncomeSettings)
            {
                // Stops the outer loop after the first match, so the message reports only one pair
                // even if several exist.
                if (pairFound)
                {
                    break;
                }
                foreach (JTableSettingItem itor2 in zeroExpenseSettings)
                {
                    if (!string.IsNullOrEmpty(itor1.Name) && !string.IsNullOrEmpty(itor2.Name) && itor1.Name.Replace("收入", "") == itor2.Name.Replace("支出", ""))
                    {
                        pairFound = true;
                        zeroPairSetting = itor1;
                        break;
                    }
                }
            }
            if (pairFound)
            {
                // The source region and department names come from the income-side setting of the
                // pair. The dialog is modal, so the method returns only after the user closes it.
                MessageBox.Show(string.Format("资金来源地区：{0}，资金来源部门：{1}的非同级收支均为0，请删除该套非同级表!", zeroPairSetting.SourceDQMC, zeroPairSetting.SourceLSGXMC), "提示");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the update on the UI thread and waits for it to finish, because
        /// this event may be raised from another thread. A null jTable clears both selections.
        /// Otherwise the view model is updated and the tree item whose Tag matches the table's
        /// Setting is highlighted.
        /// </summary>
        private void viewModel_OnJTableSettingItemChangedHandler(object sender, JTableSettingItemArgs e)
        {
            this.Dispatcher.Invoke(new Action(delegate {
                if (e.jTable == null)
                {
                    this.viewModel.SelectedSettingItem2 = null;
                    this.viewModel.SelectedJTable = null;
                }
                else
                {
                    this.viewModel.SelectedSettingItem2 = e.jTable.Setting;
                    this.viewModel.SelectedJTable = e.jTable;
                    ObservableCollection<JTableNode> itemsSource = this.tree2.ItemsSource as ObservableCollection<JTableNode>;
                    if (itemsSource != null)
                    {
                        // If the tree's item containers are not yet generated, this forces a
                        // layout pass so FindTreeViewItem has TreeViewItems to walk. Without it,
                        // nothing could be selected.
                        if (this.tree2.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                        {
                            this.tree2.InvalidateArrange();
                            this.tree2.InvalidateMeasure();
                            this.tree2.InvalidateVisual();
                            this.tree2.UpdateLayout();
                        }
                        // Clears IsSelected on every item it visits and sets it again only on the
                        // node whose Tag equals (by ==) the changed table's Setting.
                        Action<TreeViewItem, JTableNode> action = delegate (TreeViewItem view, JTableNode item) {
                            if ((view == null) || (item == null))
                            {
                                return;
                            }
                            view.IsSelected = false;
                            JTableSettingItem tag = item.Tag as JTableSettingItem;
                            if (tag == e.jTable.Setting)
                            {
                                view.IsSelected = true;
                            }
                        };
                        this.FindTreeViewItem(this.tree2.ItemContainerGenerator, itemsSource, action);
                    }
                }
            }), new object[0]);
        }

        /// <summary>
        /// Reacts only to SelectedSettingItem changes. It scrolls the menu so the newly selected
        /// setting is visible, and ignores a null selection.
        /// </summary>
        private void viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propertyName = e.PropertyName;
            if (propertyName != null)
            {
                if (!(propertyName == "SelectedSettingItem"))
                {
                    return;
                }
                if (this.viewModel.SelectedSettingItem != null)
                {
                    this.menu.ScrollIntoView(this.viewModel.SelectedSettingItem);
                }
            }
        }

        /// <summary>
        /// Toggles mapped cells between formula and frozen text. IsFinalAccounts true writes stored
        /// formulas back; false saves each formula once and replaces it with its displayed text. An
        /// open contrast overlay is removed first, so the sheet's own values and column widths are
        /// in place before any cell is read or written.
        /// </summary>
        private void FinalAccount()
        {
            if (this.isOpenContrast.IsChecked == true)
            {
                this.restoreOrgData();
                this.isOpenContrast.IsChecked = false;
            }
            // Compares against the DWDM from the previous run, before the loop overwrites it. A
            // different unit gets an empty dictionary, so another unit's formulas are never
            // written back into this one.
            if (!string.IsNullOrEmpty(backFormulaDWDM) && (backFormulaDWDM != this.viewModel.SelectedJTable.Setting.DWDM))
            {
                this.backFormula = new Dictionary<string, string>();
            }
            for (int i = 0; i < this.viewModel.JTables().Count; i++)
            {
                JTable item = this.viewModel.JTables()[i] as JTable;
                if (item == null)
                {
                    // For a JTableSpliter, only its first inner table is handled.
                    item = (this.viewModel.JTables()[i] as JTableSpliter).AchieveJTables()[0] as JTable;
                }
                // Updated on every pass, so after the loop it holds the DWDM of the last table.
                backFormulaDWDM = item.Setting.DWDM;
                foreach (ModelJTableMappingItem mappingItem in (from j in item.Mapping.Items
                    where j.ExcelPosition != null
                    select j).ToList<ModelJTableMappingItem>())
                {
                    if (this.IsFinalAccounts)
                    {
                        // Keys are Setting.Sign joined to ExcelPos, so the same position in
                        // different tables gets separate entries. Cells with no saved key keep
                        // whatever they hold.
                        if (this.backFormula.ContainsKey(item.Setting.Sign + mappingItem.ExcelPos))
                        {
                            item.ActiveSheet.Cells[mappingItem.ExcelPosition[0], mappingItem.ExcelPosition[1]].Formula = this.backFormula[item.Setting.Sign + mappingItem.ExcelPos];
                        }
                    }
                    else
                    {
                        string formula = item.ActiveSheet.Cells[mappingItem.ExcelPosition[0], mappingItem.ExcelPosition[1]].Formula;
                        if (!string.IsNullOrEmpty(formula))
                        {
                            // The first saved formula wins. Freezing twice without restoring in
                            // between does not overwrite it with an empty value.
                            if (!this.backFormula.ContainsKey(item.Setting.Sign + mappingItem.ExcelPos))
                            {
                                this.backFormula.Add(item.Setting.Sign + mappingItem.ExcelPos, formula);
                            }
                            // The displayed text is read before the formula is cleared and written
                            // back afterwards, so the cell keeps showing the same figure, now as a
                            // static value.
                            string text = item.ActiveSheet.Cells[mappingItem.ExcelPosition[0], mappingItem.ExcelPosition[1]].Text;
                            item.ActiveSheet.Cells[mappingItem.ExcelPosition[0], mappingItem.ExcelPosition[1]].Formula = string.Empty;
                            item.ActiveSheet.Cells[mappingItem.ExcelPosition[0], mappingItem.ExcelPosition[1]].Text = text;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts with an empty name. setDefault replaces it when a last-selected table or current
        /// selection exists.
        /// </summary>
        private void tree2_Loaded(object sender, RoutedEventArgs e)
        {
            this.setDefault("");
        }

        /// <summary>
        /// Picks which tree node to select. The argument is used only if neither
        /// LastSelectedTableName nor a selected table is available. When the context DWDM ends with
        /// "X", any name other than the income or expense table is forced to "收入表" (income table).
        /// </summary>
        private void setDefault(string name)
        {
            if (JTableContext.Instance.LastSelectedTableName != null)
            {
                name = JTableContext.Instance.LastSelectedTableName;
            }
            else if (this.viewModel.SelectedJTable != null)
            {
                name = this.viewModel.SelectedJTable.Setting.Name2;
            }
            if (JTableContext.Instance.Setting.DWDM.EndsWith("X") && ((name != "收入表") && (name != "支出表")))
            {
                name = "收入表";
            }
            ObservableCollection<JTableNode> itemsSource = this.tree2.ItemsSource as ObservableCollection<JTableNode>;
            if (itemsSource != null)
            {
                if (this.tree2.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    this.tree2.InvalidateArrange();
                    this.tree2.InvalidateMeasure();
                    this.tree2.InvalidateVisual();
                    this.tree2.UpdateLayout();
                }
                // Selection goes through the view model, not through IsSelected. The matching node
                // sets SelectedSettingItem and isSelectedTree, while every visited item has its
                // IsSelected cleared.
                Action<TreeViewItem, JTableNode> action = delegate (TreeViewItem view, JTableNode item) {
                    if ((view == null) || (item == null))
                    {
                        return;
                    }
                    view.IsSelected = false;
                    JTableSettingItem tag = item.Tag as JTableSettingItem;
                    if ((tag != null) && (tag.Name2 == name))
                    {
                        this.viewModel.SelectedSettingItem = item.Tag as JTableSettingItem;
                        this.isSelectedTree = true;
                    }
                };
                // The UntilSelected variant is used, as opposed to FindTreeViewItem in the other
                // handler.
                this.FindTreeViewItemUntilSelected(this.tree2.ItemContainerGenerator, itemsSource, action);
            }
        }

        /// <summary>
        /// Fills two sheet columns with last-year figures and percentage changes for the current
        /// table. It runs only in contrast mode, and only when the active column differs from
        /// currentDBColumn, so clicks in the same column do not rebuild the overlay. restoreOrgData
        /// resets currentDBColumn to -1, which allows the next call through.
        /// </summary>
        private void setCompareData(CellEventArgs e)
        {
            if (this.IsOpenContrast)
            {
                if (((this.viewModel.SelectedJTable == null) || (this.viewModel.SelectedJTable.ActiveSheet == null)) || ((this.viewModel.SelectedJTable.ActiveSheet.ActiveColumn == null) || (this.currentDBColumn == this.viewModel.SelectedJTable.ActiveSheet.ActiveColumn.Index)))
                {
                    return;
                }
                if (e == null)
                {
                    // A null argument, such as a call not driven by a cell event, falls back to
                    // the last stored cell arguments.
                    e = this.currentCellArgs;
                }
                if ((e != null) && (e.Setting != null))
                {
                    // Recorded before the isDBColumn check, so a column that fails that check
                    // still blocks repeat calls until the active column changes.
                    this.currentDBColumn = this.viewModel.SelectedJTable.ActiveSheet.ActiveColumn.Index;
                    if (JTableSettingHelper.Instance.isDBColumn(e.Setting.Sign, this.currentDBColumn))
                    {
                        if ((e.Item != null) && !string.IsNullOrEmpty(e.Item.DataColumnName))
                        {
                            // postion holds the header row in [0] and the last-year column in [1];
                            // the change column is [1]+1. For example, {"3","5"} puts headers at
                            // row 3 in columns 5 and 6.
                            this.postion = JTableSettingHelper.Instance.getDBPostion(e.Setting.Sign);
                            if ((this.postion == null) || (this.postion.Length != 2))
                            {
                                return;
                            }
                            // Widths are captured only while they are zero, which is how
                            // restoreOrgData leaves them. This keeps the pre-overlay widths rather
                            // than the 165/50 set below.
                            if (this.dwWidth == 0.0)
                            {
                                this.dwWidth = this.viewModel.SelectedJTable.ActiveSheet.GetActualColumnWidth(int.Parse(this.postion[1]), SheetArea.Cells);
                            }
                            if (this.dmWidth == 0.0)
                            {
                                this.dmWidth = this.viewModel.SelectedJTable.ActiveSheet.GetActualColumnWidth(int.Parse(this.postion[1]) + 1, SheetArea.Cells);
                            }
                            // The snapshot is taken only while the list is empty, so values
                            // already replaced by the overlay are never saved as originals. Null
                            // cells are not recorded, and only rows from the header row to the end
                            // of the sheet are included.
                            if (this.orgDataList.Count <= 0)
                            {
                                int sheetRow = int.Parse(this.postion[0]);
                                while (sheetRow < this.viewModel.SelectedJTable.ActiveSheet.Rows.Count)
                                {
                                    OrgValue dwValue = new OrgValue {
                                        Row = sheetRow,
                                        Column = int.Parse(this.postion[1])
                                    };
                                    if (this.viewModel.SelectedJTable.ActiveSheet.GetValue(sheetRow, dwValue.Column) != null)
                                    {
                                        dwValue.value = this.viewModel.SelectedJTable.ActiveSheet.GetValue(sheetRow, dwValue.Column).ToString();
                                        dwValue.styleName = this.viewModel.SelectedJTable.ActiveSheet.Cells[sheetRow, dwValue.Column].StyleName;
                                        this.orgDataList.Add(dwValue);
                                    }
                                    OrgValue dmValue = new OrgValue {
                                        Row = sheetRow,
                                        Column = int.Parse(this.postion[1]) + 1
                                    };
                                    if (this.viewModel.SelectedJTable.ActiveSheet.GetValue(sheetRow, dmValue.Column) != null)
                                    {
                                        dmValue.value = this.viewModel.SelectedJTable.ActiveSheet.GetValue(sheetRow, dmValue.Column).ToString();
                                        dmValue.styleName = this.viewModel.SelectedJTable.ActiveSheet.Cells[sheetRow, dmValue.Column].StyleName;
                                        this.orgDataList.Add(dmValue);
                                    }
                                    sheetRow++;
                                }
                            }
                            // Registers the sign for cell monitoring once; later calls for the
                            // same sign skip it.
                            if (!JTableContext.Instance.JTableCellMonitorDic.ContainsKey(e.Setting.Sign))
                            {
                                JTableContext.Instance.AddJTableCellMonitorDic(e.Setting.Sign, "columnName", "actiionType");
                            }
                            JTable selectedJTable = this.viewModel.SelectedJTable;
                            List<ModelJTableCompareData> compareDataList = JTableSettingHelper.Instance.getCompareDataList(e.Setting.Sign, e.Row, e.Column);
                            // Reads each row's current-year value from the table. An empty string
                            // counts as 0, and a null value leaves CurrentYearValue as
                            // getCompareDataList returned it.
                            for (int i = 0; i < compareDataList.Count; i++)
                            {
                                object currentValue = selectedJTable.GetValue(e.Setting.Sign, compareDataList[i].ColumnName);
                                if (currentValue != null)
                                {
                                    if (string.IsNullOrEmpty(currentValue.ToString()))
                                    {
                                        compareDataList[i].CurrentYearValue = 0.0;
                                    }
                                    else
                                    {
                                        compareDataList[i].CurrentYearValue = double.Parse(currentValue.ToString());
                                    }
                                }
                            }
                            this.JTableDataComparer.CompareColumn(compareDataList, e.Setting, e.Item, e.Value, e);
                            if ((this.postion != null) && (this.postion.Length == 2))
                            {
                                this.isDBState = true;
                                // Fixed widths of 165 for the last-year column and 50 for the
                                // change column. restoreOrgData puts back the saved widths.
                                this.viewModel.SelectedJTable.ActiveSheet.SetColumnWidth(int.Parse(this.postion[1]), SheetArea.Cells, 165.0);
                                this.viewModel.SelectedJTable.ActiveSheet.SetColumnWidth(int.Parse(this.postion[1]) + 1, SheetArea.Cells, 50.0);
                                // This header branch tests the selected setting's Sign, while the
                                // next one tests the event's Setting.Sign.
                                if ((this.viewModel.SelectedSettingItem.Sign == "j1_1") || (this.viewModel.SelectedSettingItem.Sign == "j2_1") || (this.viewModel.SelectedSettingItem.Sign == "j1_8") || (this.viewModel.SelectedSettingItem.Sign == "j2_7"))
                                {
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]), "上年");
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]) + 1, "增减(%)");
                                }
                                else
                                {
                                    string lastYearTitle = "上年";
                                    if ((e.Setting.Sign == "j1_3") || (e.Setting.Sign == "j1_4") || (e.Setting.Sign == "j1_5") || (e.Setting.Sign == "j1_6") || (e.Setting.Sign == "j1_7") || (e.Setting.Sign == "j2_3") || (e.Setting.Sign == "j2_3f") || (e.Setting.Sign == "j2_4") || (e.Setting.Sign == "j2_5") || (e.Setting.Sign == "j2_6"))
                                    {
                                        // Adds the column number relative to the overlay. For
                                        // example, e.Column 8 with postion[1] 5 gives 8 - 5 - 1 =
                                        // 2, so the header reads "上年（第2列）" (last year, column 2).
                                        lastYearTitle = string.Format("上年（第{0}列）", (e.Column - int.Parse(this.postion[1])) - 1);
                                    }
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]), lastYearTitle);
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]) + 1, "增减(%)");
                                }
                                this.viewModel.SelectedJTable.ActiveSheet.Cells[int.Parse(this.postion[0]), int.Parse(this.postion[1])].Foreground = new SolidColorBrush(Colors.Blue);
                                this.viewModel.SelectedJTable.ActiveSheet.Cells[int.Parse(this.postion[0]), int.Parse(this.postion[1]) + 1].Foreground = new SolidColorBrush(Colors.Blue);
                                // Both named styles are added to the first sheet on every run of
                                // this branch. numStyle is right-aligned and CanNotCompareStyle is
                                // centred; both use the same fill, blue text and black borders.
                                this.viewModel.SelectedJTable.Sheets[0].NamedStyles.Add(new StyleInfo { 
                                    Name = "numStyle",
                                    Background = new SolidColorBrush(Color.FromRgb(0xfe, 0xee, 0xbd)),
                                    Foreground = new SolidColorBrush(Colors.Blue),
                                    FontSize = 12.0,
                                    BorderLeft = new BorderLine(Colors.Black),
                                    BorderRight = new BorderLine(Colors.Black),
                                    BorderBottom = new BorderLine(Colors.Black),
                                    BorderTop = new BorderLine(Colors.Black),
                                    HorizontalAlignment = CellHorizontalAlignment.Right
                                });
                                this.viewModel.SelectedJTable.Sheets[0].NamedStyles.Add(new StyleInfo { 
                                    Name = "CanNotCompareStyle",
                                    Background = new SolidColorBrush(Color.FromRgb(0xfe, 0xee, 0xbd)),
                                    Foreground = new SolidColorBrush(Colors.Blue),
                                    FontSize = 12.0,
                                    BorderLeft = new BorderLine(Colors.Black),
                                    BorderRight = new BorderLine(Colors.Black),
                                    BorderBottom = new BorderLine(Colors.Black),
                                    BorderTop = new BorderLine(Colors.Black),
                                    HorizontalAlignment = CellHorizontalAlignment.Center
                                });
                                foreach (ModelJTableCompareData data in compareDataList)
                                {
                                    if (data == null)
                                    {
                                        continue;
                                    }
                                    // Captured once, from the first compared row, and cleared by
                                    // restoreOrgData.
                                    if (string.IsNullOrEmpty(this.defaultStyleName))
                                    {
                                        this.defaultStyleName = this.viewModel.SelectedJTable.Sheets[0].Cells[data.Row, int.Parse(this.postion[1])].StyleName;
                                    }
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(data.Row, int.Parse(this.postion[1]), data.StrLastYearValue);
                                    // The percentage is computed from the last-year string and the
                                    // current value as text.
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(data.Row, int.Parse(this.postion[1]) + 1, this.JTableDataComparer.ComparLastAndCurrent(data.StrLastYearValue, data.CurrentYearValue.ToString()));
                                    this.viewModel.SelectedJTable.Sheets[0].Cells[data.Row, int.Parse(this.postion[1])].StyleName = "numStyle";
                                    this.viewModel.SelectedJTable.Sheets[0].Cells[data.Row, int.Parse(this.postion[1]) + 1].StyleName = "numStyle";
                                    // A non-empty TextValue replaces the computed percentage in
                                    // the change column.
                                    if (!string.IsNullOrEmpty(data.TextValue))
                                    {
                                        this.viewModel.SelectedJTable.ActiveSheet.SetValue(data.Row, int.Parse(this.postion[1]) + 1, data.TextValue);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Undoes setCompareData. It writes back the saved values and styles, restores the saved
        /// column widths, and clears every piece of overlay state (column, list, style name,
        /// widths, postion). This lets the next setCompareData call capture fresh originals.
        /// postion must be restored before it is set to null, because the width reset needs it.
        /// </summary>
        public void restoreOrgData()
        {
            if (this.orgDataList != null)
            {
                foreach (OrgValue orgValue in this.orgDataList)
                {
                    // Only entries that were captured with a value are rewritten.
                    if (orgValue.value != null)
                    {
                        this.viewModel.SelectedJTable.ActiveSheet.SetValue(orgValue.Row, orgValue.Column, orgValue.value);
                        this.viewModel.SelectedJTable.ActiveSheet.Cells[orgValue.Row, orgValue.Column].StyleName = orgValue.styleName;
                    }
                }
            }
            if ((this.postion != null) && (this.postion.Length == 2))
            {
                this.viewModel.SelectedJTable.ActiveSheet.SetColumnWidth(int.Parse(this.postion[1]), SheetArea.Cells, this.dwWidth);
                this.viewModel.SelectedJTable.ActiveSheet.SetColumnWidth(int.Parse(this.postion[1]) + 1, SheetArea.Cells, this.dmWidth);
            }
            this.isDBState = false;
            this.currentDBColumn = -1;
            this.orgDataList.Clear();
            this.defaultStyleName = "";
            this.dwWidth = 0.0;
            this.dmWidth = 0.0;
            this.postion = null;
        }

        /// <summary>
        /// Recomputes the change column for an edited row while contrast is shown and no save is
        /// running. It reads the last-year value from the overlay column, so postion must already
        /// be set by setCompareData.
        /// </summary>
        private void JTableCellValueChangedHandler(int[] cellPosition, string value)
        {
            if (this._IsOpenContrast && !this.isNowSave)
            {
                object lastYearValue = this.viewModel.SelectedJTable.ActiveSheet.Cells[cellPosition[0], int.Parse(this.postion[1])].Value;
                if ((lastYearValue != null) && (value != null))
                {
                    // Events are suspended around the write so that setting the change cell does
                    // not raise another cell-changed round through the table.
                    this.viewModel.SelectedJTable.SuspendEvent();
                    string change = this.JTableDataComparer.ComparLastAndCurrent(lastYearValue.ToString(), value);
                    // An empty comparison result leaves the existing change cell as it is.
                    if (!string.IsNullOrEmpty(change))
                    {
                        this.viewModel.SelectedJTable.ActiveSheet.SetValue(cellPosition[0], int.Parse(this.postion[1]) + 1, change);
                    }
                    this.viewModel.SelectedJTable.ResumeEvent();
                }
            }
        }
    }
}
