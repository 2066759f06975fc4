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
        private static JSDR import = null;
        private static JSDR importgx = null;
        private static string backSign = string.Empty;

        public event PropertyChangedEventHandler PropertyChanged;

        private bool ValidateAllFENZero()
        {
            List<JTableSettingItem> list = new List<JTableSettingItem>();
            List<JTableSettingItem> list2 = new List<JTableSettingItem>();
            UIElementCollection children = this.viewModel.JTables();
            int j = 0;
            while (j < children.Count)
            {
                IJTableBase jtable = children[j] as IJTableBase;
                if (jtable.Setting.DataTableName.StartsWith("j1") || jtable.Setting.DataTableName.StartsWith("j2"))
                {
                    if (jtable is JTableSpliter)
                    {
                        UIElementCollection uIElements = ((JTableSpliter)jtable).AchieveJTables();
                        for (int i = 0; i < uIElements.Count; i++)
                        {
                            bool flag = false;
                            bool flag2 = false;
                            if (uIElements[i] is JTable)
                            {
                                IJTableBase iJTableBase = uIElements[i] as IJTableBase;
                                if (iJTableBase.Setting.DataTableName.Contains("j1_2f") || iJTableBase.Setting.DataTableName.Contains("j2_2f"))
                                {
                                    if (JTableContext.Instance.DataState.ZXXCFMode == 1 && iJTableBase.Setting.zxxcfxxlb == ((JTableSetting)iJTableBase.Setting).XXLBDM || (JTableContext.Instance.DataState.ZXXCFMode == 2 && iJTableBase.Setting.zxxcfxxlb != ((JTableSetting)iJTableBase.Setting).XXLBDM || JTableContext.Instance.DataState.ZXXCFMode == 0))
                                    {
                                        flag = ((JTable)uIElements[i]).IsAllZero;
                                    }
                                    if (flag)
                                    {
                                        list.Add(iJTableBase.Setting);
                                    }
                                }
                                if (iJTableBase.Setting.DataTableName.Contains("j1_3f") || iJTableBase.Setting.DataTableName.Contains("j2_3f"))
                                {
                                    if (JTableContext.Instance.DataState.ZXXCFMode == 1 && iJTableBase.Setting.zxxcfxxlb == ((JTableSetting)iJTableBase.Setting).XXLBDM || (JTableContext.Instance.DataState.ZXXCFMode == 2 && iJTableBase.Setting.zxxcfxxlb != ((JTableSetting)iJTableBase.Setting).XXLBDM || JTableContext.Instance.DataState.ZXXCFMode == 0))
                                    {
                                        flag2 = ((JTable)uIElements[i]).IsAllZero;
                                    }
                                    if (flag2)
                                    {
                                        list2.Add(iJTableBase.Setting);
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
            bool flag3 = false;
            JTableSettingItem jTableSettingItem = null;
            using (List<JTableSettingItem>.Enumerator enumerator = list.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    JTableSettingItem itor1 = enumerator.Current;
                    if (flag3)
                    {
                        break;
                    }
                    using (List<JTableSettingItem>.Enumerator enumerator2 = list2.GetEnumerator())
                    {
                        while (enumerator2.MoveNext())
                        {
                            JTableSettingItem itor2 = enumerator2.Current;
                            if (!string.IsNullOrEmpty(itor1.Name) && !string.IsNullOrEmpty(itor2.Name) && itor1.Name.Replace("收入", "") == itor2.Name.Replace("支出", ""))
                            {
                                flag3 = true;
                                jTableSettingItem = itor1;
                                break;
                            }
                        }
                    }
                }
            }
            if (flag3)
            {
                MessageBox.Show(string.Format("资金来源地区：{0}，资金来源部门：{1}的非同级收支均为0，请删除该套非同级表!", jTableSettingItem.SourceDQMC, jTableSettingItem.SourceLSGXMC), "提示");
                return true;
            }
            return false;
        }

        private void viewModel_OnJTableSettingItemChangedHandler(object arg1, JTableSettingItemArgs arg2)
        {
            this.Dispatcher.Invoke(new Action(delegate {
                ObservableCollection<JTableNode> itemsSource;
                Action<TreeViewItem, JTableNode> action = null;
                if (arg2.jTable == null)
                {
                    this.viewModel.SelectedSettingItem2 = null;
                    this.viewModel.SelectedJTable = null;
                }
                else
                {
                    this.viewModel.SelectedSettingItem2 = arg2.jTable.Setting;
                    this.viewModel.SelectedJTable = arg2.jTable;
                    itemsSource = this.tree2.ItemsSource as ObservableCollection<JTableNode>;
                    if (itemsSource != null)
                    {
                        if (this.tree2.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                        {
                            this.tree2.InvalidateArrange();
                            this.tree2.InvalidateMeasure();
                            this.tree2.InvalidateVisual();
                            this.tree2.UpdateLayout();
                        }
                        ItemContainerGenerator itemContainerGenerator = this.tree2.ItemContainerGenerator;
                        ObservableCollection<JTableNode> nodelist = itemsSource;
                        if (action == null)
                        {
                            action = delegate (TreeViewItem view, JTableNode item) {
                                if ((view == null) || (item == null))
                                {
                                    return;
                                }
                                view.IsSelected = false;
                                JTableSettingItem tag = item.Tag as JTableSettingItem;
                                if ((object)tag == (object)arg2.jTable.Setting)
                                {
                                    view.IsSelected = true;
                                }
                            };
                        }
                        this.FindTreeViewItem(itemContainerGenerator, nodelist, action);
                    }
                }
            }), new object[0]);
        }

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

        private void FinalAccount()
        {
            bool? isChecked = this.isOpenContrast.IsChecked;
            bool flag = true;
            if ((isChecked.GetValueOrDefault() == flag) && isChecked.HasValue)
            {
                this.restoreOrgData();
                this.isOpenContrast.IsChecked = false;
            }
            if (!string.IsNullOrEmpty(backSign) && (backSign != ((JTableSetting)this.viewModel.SelectedJTable.Setting).DWDM))
            {
                this.backFormula = new Dictionary<string, string>();
            }
            for (int i = 0; i < this.viewModel.JTables().Count; i++)
            {
                JTable item = this.viewModel.JTables()[i] as JTable;
                if (item == null)
                {
                    item = (this.viewModel.JTables()[i] as JTableSpliter).AchieveJTables()[0] as JTable;
                }
                backSign = ((JTableSetting)item.Setting).DWDM;
                using (List<ModelJTableMappingItem>.Enumerator enumerator = ((from j in item.Mapping.Items
                    where j.ExcelPosition != null
                    select j).ToList<ModelJTableMappingItem>()).GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ModelJTableMappingItem row = enumerator.Current;
                        if (this.IsFinalAccounts)
                        {
                            if (this.backFormula.ContainsKey(item.Setting.Sign + row.ExcelPos))
                            {
                                item.ActiveSheet.Cells[row.ExcelPosition[0], row.ExcelPosition[1]].Formula = this.backFormula[item.Setting.Sign + row.ExcelPos];
                            }
                        }
                        else
                        {
                            string str = item.ActiveSheet.Cells[row.ExcelPosition[0], row.ExcelPosition[1]].Formula;
                            if (!string.IsNullOrEmpty(str))
                            {
                                if (!this.backFormula.ContainsKey(item.Setting.Sign + row.ExcelPos))
                                {
                                    this.backFormula.Add(item.Setting.Sign + row.ExcelPos, str);
                                }
                                string text = item.ActiveSheet.Cells[row.ExcelPosition[0], row.ExcelPosition[1]].Text;
                                item.ActiveSheet.Cells[row.ExcelPosition[0], row.ExcelPosition[1]].Formula = string.Empty;
                                item.ActiveSheet.Cells[row.ExcelPosition[0], row.ExcelPosition[1]].Text = text;
                            }
                        }
                    }
                }
            }
        }

        private void tree2_Loaded(object sender, RoutedEventArgs e)
        {
            this.setDefault("");
        }

        private void setDefault(string name)
        {
            ObservableCollection<JTableNode> itemsSource;
            Action<TreeViewItem, JTableNode> action = null;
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
            itemsSource = this.tree2.ItemsSource as ObservableCollection<JTableNode>;
            if (itemsSource != null)
            {
                if (this.tree2.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                {
                    this.tree2.InvalidateArrange();
                    this.tree2.InvalidateMeasure();
                    this.tree2.InvalidateVisual();
                    this.tree2.UpdateLayout();
                }
                ItemContainerGenerator itemContainerGenerator = this.tree2.ItemContainerGenerator;
                ObservableCollection<JTableNode> nodelist = itemsSource;
                if (action == null)
                {
                    action = delegate (TreeViewItem view, JTableNode item) {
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
                }
                this.FindTreeViewItem2(itemContainerGenerator, nodelist, action);
            }
        }

        private void setCompareData(CellEventArgs e)
        {
            int num;
            OrgValue value2;
            OrgValue value3;
            if (this.IsOpenContrast)
            {
                if (((this.viewModel.SelectedJTable == null) || (this.viewModel.SelectedJTable.ActiveSheet == null)) || ((this.viewModel.SelectedJTable.ActiveSheet.ActiveColumn == null) || (this.currentDBColumn == this.viewModel.SelectedJTable.ActiveSheet.ActiveColumn.Index)))
                {
                    return;
                }
                if (e == null)
                {
                    e = this.currentCellArgs;
                }
                if ((e != null) && (e.Setting != null))
                {
                    this.currentDBColumn = this.viewModel.SelectedJTable.ActiveSheet.ActiveColumn.Index;
                    if (JTableSettingHelper.Instance.isDBColumn(e.Setting.Sign, this.currentDBColumn))
                    {
                        if ((e.Item != null) && !string.IsNullOrEmpty(e.Item.DataColumnName))
                        {
                            this.postion = JTableSettingHelper.Instance.getDBPostion(e.Setting.Sign);
                            if ((this.postion == null) || (this.postion.Length != 2))
                            {
                                return;
                            }
                            if (this.dwWidth == 0.0)
                            {
                                this.dwWidth = this.viewModel.SelectedJTable.ActiveSheet.GetActualColumnWidth(int.Parse(this.postion[1]), SheetArea.Cells);
                            }
                            if (this.dmWidth == 0.0)
                            {
                                this.dmWidth = this.viewModel.SelectedJTable.ActiveSheet.GetActualColumnWidth(int.Parse(this.postion[1]) + 1, SheetArea.Cells);
                            }
                            if (this.orgDataList.Count <= 0)
                            {
                                num = int.Parse(this.postion[0]);
                                while (num < this.viewModel.SelectedJTable.ActiveSheet.Rows.Count)
                                {
                                    value2 = new OrgValue {
                                        Row = num,
                                        Column = int.Parse(this.postion[1])
                                    };
                                    if (this.viewModel.SelectedJTable.ActiveSheet.GetValue(num, value2.Column) != null)
                                    {
                                        value2.value = this.viewModel.SelectedJTable.ActiveSheet.GetValue(num, value2.Column).ToString();
                                        value2.styleName = this.viewModel.SelectedJTable.ActiveSheet.Cells[num, value2.Column].StyleName;
                                        this.orgDataList.Add(value2);
                                    }
                                    value3 = new OrgValue {
                                        Row = num,
                                        Column = int.Parse(this.postion[1]) + 1
                                    };
                                    if (this.viewModel.SelectedJTable.ActiveSheet.GetValue(num, value3.Column) != null)
                                    {
                                        value3.value = this.viewModel.SelectedJTable.ActiveSheet.GetValue(num, value3.Column).ToString();
                                        value3.styleName = this.viewModel.SelectedJTable.ActiveSheet.Cells[num, value3.Column].StyleName;
                                        this.orgDataList.Add(value3);
                                    }
                                    num++;
                                }
                            }
                            if (!JTableContext.Instance.JTableCellMonitorDic.ContainsKey(e.Setting.Sign))
                            {
                                JTableContext.Instance.AddJTableCellMonitorDic(e.Setting.Sign, "columnName", "actiionType");
                            }
                            int row = e.Row;
                            int column = e.Column;
                            JTable selectedJTable = this.viewModel.SelectedJTable;
                            List<ModelJTableCompareData> compareDataList = JTableSettingHelper.Instance.getCompareDataList(e.Setting.Sign, row, column);
                            for (int i = 0; i < compareDataList.Count; i++)
                            {
                                object obj3 = selectedJTable.GetValue(e.Setting.Sign, compareDataList[i].ColumnName);
                                if (obj3 != null)
                                {
                                    if (string.IsNullOrEmpty(obj3.ToString()))
                                    {
                                        compareDataList[i].CurrentYearValue = 0.0;
                                    }
                                    else
                                    {
                                        compareDataList[i].CurrentYearValue = double.Parse(obj3.ToString());
                                    }
                                }
                            }
                            this.JTableDataComparer.CompareColumn(compareDataList, e.Setting, e.Item, e.Value, e);
                            if ((this.postion != null) && (this.postion.Length == 2))
                            {
                                this.isDBState = true;
                                this.viewModel.SelectedJTable.ActiveSheet.SetColumnWidth(int.Parse(this.postion[1]), SheetArea.Cells, 165.0);
                                this.viewModel.SelectedJTable.ActiveSheet.SetColumnWidth(int.Parse(this.postion[1]) + 1, SheetArea.Cells, 50.0);
                                if ((this.viewModel.SelectedSettingItem.Sign == "j1_1") || (this.viewModel.SelectedSettingItem.Sign == "j2_1") || (this.viewModel.SelectedSettingItem.Sign == "j1_8") || (this.viewModel.SelectedSettingItem.Sign == "j2_7"))
                                {
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]), "上年");
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]) + 1, "增减(%)");
                                }
                                else
                                {
                                    string str = "上年";
                                    if ((e.Setting.Sign == "j1_3") || (e.Setting.Sign == "j1_4") || (e.Setting.Sign == "j1_5") || (e.Setting.Sign == "j1_6") || (e.Setting.Sign == "j1_7") || (e.Setting.Sign == "j2_3") || (e.Setting.Sign == "j2_3f") || (e.Setting.Sign == "j2_4") || (e.Setting.Sign == "j2_5") || (e.Setting.Sign == "j2_6"))
                                    {
                                        str = string.Format("上年（第{0}列）", (e.Column - int.Parse(this.postion[1])) - 1);
                                    }
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]), str);
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(int.Parse(this.postion[0]), int.Parse(this.postion[1]) + 1, "增减(%)");
                                }
                                this.viewModel.SelectedJTable.ActiveSheet.Cells[int.Parse(this.postion[0]), int.Parse(this.postion[1])].Foreground = new SolidColorBrush(Colors.Blue);
                                this.viewModel.SelectedJTable.ActiveSheet.Cells[int.Parse(this.postion[0]), int.Parse(this.postion[1]) + 1].Foreground = new SolidColorBrush(Colors.Blue);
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
                                    if (string.IsNullOrEmpty(this.defaultStyleName))
                                    {
                                        this.defaultStyleName = this.viewModel.SelectedJTable.Sheets[0].Cells[data.Row, int.Parse(this.postion[1])].StyleName;
                                    }
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(data.Row, int.Parse(this.postion[1]), data.StrLastYearValue);
                                    this.viewModel.SelectedJTable.ActiveSheet.SetValue(data.Row, int.Parse(this.postion[1]) + 1, this.JTableDataComparer.ComparLastAndCurrent(data.StrLastYearValue, data.CurrentYearValue.ToString()));
                                    this.viewModel.SelectedJTable.Sheets[0].Cells[data.Row, int.Parse(this.postion[1])].StyleName = "numStyle";
                                    this.viewModel.SelectedJTable.Sheets[0].Cells[data.Row, int.Parse(this.postion[1]) + 1].StyleName = "numStyle";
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

        public void restoreOrgData()
        {
            if (this.orgDataList != null)
            {
                foreach (OrgValue value2 in this.orgDataList)
                {
                    if (value2.value != null)
                    {
                        this.viewModel.SelectedJTable.ActiveSheet.SetValue(value2.Row, value2.Column, value2.value);
                        this.viewModel.SelectedJTable.ActiveSheet.Cells[value2.Row, value2.Column].StyleName = value2.styleName;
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

        private void JTableCellValueChangedHandler(int[] po, string value)
        {
            if (this._IsOpenContrast && !this.isNowSave)
            {
                object obj2 = this.viewModel.SelectedJTable.ActiveSheet.Cells[po[0], int.Parse(this.postion[1])].Value;
                if ((obj2 != null) && (value != null))
                {
                    this.viewModel.SelectedJTable.SuspendEvent();
                    string str = this.JTableDataComparer.ComparLastAndCurrent(obj2.ToString(), value);
                    if (!string.IsNullOrEmpty(str))
                    {
                        this.viewModel.SelectedJTable.ActiveSheet.SetValue(po[0], int.Parse(this.postion[1]) + 1, str);
                    }
                    this.viewModel.SelectedJTable.ResumeEvent();
                }
            }
        }
    }
}
