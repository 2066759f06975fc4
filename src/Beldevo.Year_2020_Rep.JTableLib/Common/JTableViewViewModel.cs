/*
 * Extends the container view model with the state that JTableView binds to: the current table,
 * data state, read-only flag, cell-property text and colour, and the button visibility flags. It
 * also adds helpers that work on the sub-tables' data. Every property setter raises
 * PropertyChanged through Notify, except those of CommandStringArg and GJCFXXLBS. The helpers form
 * a chain: AchieveDataSet merges all sub-table data by table name, Spliter turns each row into a
 * one-row table, and AchieveItems picks out the one-row tables that belong to a setting.
 * GetErrorColumnName uses AchieveDataSet to check that, after a school-stage split, the stage rows
 * add up to the whole-school row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalaSoft.MvvmLight.Command;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    /// <summary>
    /// JTableView 的视图模型
    /// </summary>
    public class JTableViewViewModel : JTableViewModelBase
    {
        /// <summary>
        /// 只读单元格的字体颜色
        /// </summary>
        public static Brush CellPropertyFontGroundRed = Brushes.Red;
        /// <summary>
        /// 读写单元格的字体颜色
        /// </summary>
        public static Brush CellPropertyFontGroundBlack = Brushes.Black;

        public JTableViewViewModel(Panel jTableOuter)
            : base(jTableOuter)
        {
        }

        #region 属性

        /// <summary>
        /// There is no change notification, so a binding only sees the command that was assigned
        /// before binding took place.
        /// </summary>
        private RelayCommand<string> _CommandStringArg;
        public RelayCommand<string> CommandStringArg
        {
            get { return _CommandStringArg; }
            set { _CommandStringArg = value; }
        }

        /// <summary>
        /// 当前显示的表(拆分组时为其当前子表)
        /// </summary>
        private JTable _SelectedJTable;
        public JTable SelectedJTable
        {
            get { return _SelectedJTable; }
            set { _SelectedJTable = value; Notify("SelectedJTable"); }
        }

        /// <summary>
        /// 当前显示的表(子表)的设置
        /// </summary>
        private JTableSettingItem _SelectedSettingItem2;
        public JTableSettingItem SelectedSettingItem2
        {
            get { return _SelectedSettingItem2; }
            set { _SelectedSettingItem2 = value; Notify("SelectedSettingItem2"); }
        }

        /// <summary>
        /// 需要非同级拆分的学校类别代码(zxxcfxxlb)
        /// </summary>
        private List<short> _GJCFXXLBS = new List<short>();
        /// <summary>
        /// Replacing or changing this list raises no notification.
        /// </summary>
        public List<short> GJCFXXLBS
        {
            get { return _GJCFXXLBS; }
            set { _GJCFXXLBS = value; }
        }

        /// <summary>
        /// 数据状态
        /// </summary>
        private ModelJTableDataState _DataState;
        public ModelJTableDataState DataState
        {
            get { return _DataState; }
            set { _DataState = value; Notify("DataState"); }
        }

        /// <summary>
        /// 只读(打印、预览)
        /// </summary>
        private bool _ReadOnly;
        public bool ReadOnly
        {
            get { return _ReadOnly; }
            set { _ReadOnly = value; Notify("ReadOnly"); }
        }

        /// <summary>
        /// 账套类型
        /// </summary>
        private AccountTypeOptions _AccountTypeOption;
        public AccountTypeOptions AccountTypeOption
        {
            get { return _AccountTypeOption; }
            set { _AccountTypeOption = value; Notify("AccountTypeOption"); }
        }

        /// <summary>
        /// 当前单元格属性：只读/读写/不可读写
        /// </summary>
        private string _CellProperty;
        public string CellProperty
        {
            get { return _CellProperty; }
            set { _CellProperty = value; Notify("CellProperty"); }
        }

        private Brush _CellPropertyFontGround = CellPropertyFontGroundBlack;
        public Brush CellPropertyFontGround
        {
            get { return _CellPropertyFontGround; }
            set { _CellPropertyFontGround = value; Notify("CellPropertyFontGround"); }
        }

        /// <summary>
        /// 上年数据对比面板
        /// </summary>
        private Visibility _JTableCompareDataVisiable = Visibility.Visible;
        public Visibility JTableCompareDataVisiable
        {
            get { return _JTableCompareDataVisiable; }
            set { _JTableCompareDataVisiable = value; Notify("JTableCompareDataVisiable"); }
        }

        #endregion

        #region 按钮可见

        private bool _JSDRVisible = true;
        /// <summary>
        /// 决算导入
        /// </summary>
        public bool JSDRVisible
        {
            get { return _JSDRVisible; }
            set { _JSDRVisible = value; Notify("JSDRVisible"); }
        }

        private bool _YZSNSVisible = true;
        /// <summary>
        /// 引入上年数
        /// </summary>
        public bool YZSNSVisible
        {
            get { return _YZSNSVisible; }
            set { _YZSNSVisible = value; Notify("YZSNSVisible"); }
        }

        private bool _OpenContrastVisible = true;
        /// <summary>
        /// 上年对比
        /// </summary>
        public bool OpenContrastVisible
        {
            get { return _OpenContrastVisible; }
            set { _OpenContrastVisible = value; Notify("OpenContrastVisible"); }
        }

        private bool _OpenToolTipVisible = true;
        /// <summary>
        /// 提示气泡
        /// </summary>
        public bool OpenToolTipVisible
        {
            get { return _OpenToolTipVisible; }
            set { _OpenToolTipVisible = value; Notify("OpenToolTipVisible"); }
        }

        private bool _FinalAccountsVisible = true;
        /// <summary>
        /// 决算公式
        /// </summary>
        public bool FinalAccountsVisible
        {
            get { return _FinalAccountsVisible; }
            set { _FinalAccountsVisible = value; Notify("FinalAccountsVisible"); }
        }

        private bool _GJCFBtnVisible = true;
        /// <summary>
        /// 非同级拆分
        /// </summary>
        public bool GJCFBtnVisible
        {
            get { return _GJCFBtnVisible; }
            set { _GJCFBtnVisible = value; Notify("GJCFBtnVisible"); }
        }

        private bool _DBReasonBtnVisible = true;
        /// <summary>
        /// 对比原因
        /// </summary>
        public bool DBReasonBtnVisible
        {
            get { return _DBReasonBtnVisible; }
            set { _DBReasonBtnVisible = value; Notify("DBReasonBtnVisible"); }
        }

        /// <summary>
        /// This one defaults to false, unlike the other button flags, which default to true.
        /// </summary>
        private bool _LookupMergedSchoolBtnVisible;
        /// <summary>
        /// 查看合并学校
        /// </summary>
        public bool LookupMergedSchoolBtnVisible
        {
            get { return _LookupMergedSchoolBtnVisible; }
            set { _LookupMergedSchoolBtnVisible = value; Notify("LookupMergedSchoolBtnVisible"); }
        }

        #endregion

        #region 数据

        /// <summary>
        /// 各表数据按表名合并为一个DataSet
        /// </summary>
        public DataSet AchieveDataSet()
        {
            DataSet ds = new DataSet();
            foreach (DataTable table in AchieveData())
            {
                // Sub-tables with the same name are merged into one table. Example: two "t1"
                // sub-tables with one row each become one t1 with two rows, with ImportRow copying
                // the values by column name.
                if (ds.Tables.Contains(table.TableName))
                {
                    DataTable target = ds.Tables[table.TableName];
                    foreach (DataRow row in table.Rows)
                    {
                        target.ImportRow(row);
                    }
                }
                else
                {
                    // The first table of each name is copied, so the later ImportRow calls never
                    // change a sub-table's own DataTable.
                    ds.Tables.Add(table.Copy());
                }
            }
            return ds;
        }

        /// <summary>
        /// 将各表的每一行拆成一张单行表
        /// </summary>
        public List<DataTable> Spliter(DataSet ds)
        {
            List<DataTable> result = new List<DataTable>();
            // A null DataSet gives an empty list rather than an exception.
            if (ds == null)
            {
                return result;
            }
            foreach (DataTable d in ds.Tables)
            {
                for (int i = 0; i < d.Rows.Count; i++)
                {
                    // Clone copies only the schema, and LoadDataRow with acceptChanges true adds
                    // the row as Unchanged; a table with 3 rows yields 3 one-row tables of the
                    // same name.
                    DataTable temp = d.Clone();
                    temp.LoadDataRow(d.Rows[i].ItemArray, true);
                    temp.TableName = d.TableName;
                    result.Add(temp);
                }
            }
            return result;
        }

        /// <summary>
        /// 选出属于某个表(或非同级拆分组)的单行表
        /// </summary>
        public DataTable[] AchieveItems(List<DataTable> tables, JTableSettingItem setting)
        {
            List<DataTable> result = new List<DataTable>();
            foreach (DataTable table in tables)
            {
                // The name is compared ignoring case, and the keys are read from index 0 of the
                // one-row tables. For a non-same-level split parent gjcf is not compared, so all
                // rows of the group match.
                if (string.Compare(table.TableName, setting.DataTableName, true) == 0
                    && table.Achieve<short>(0, "zxxcfxxlb") == setting.zxxcfxxlb
                    && table.Achieve<int>(0, "reserved") == setting.Reserved
                    && (setting.IsGJCFParent || table.Achieve<short>(0, "gjcf") == setting.gjcf))
                {
                    result.Add(table);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// 中小学拆分后，各学段行之和与全校行不相等的列(表名.列名)；都相等时为空
        /// </summary>
        public string GetErrorColumnName()
        {
            int[] parts;
            JTableSetting setting = JTableContext.Instance.Setting;
            // The check is skipped when there is no data state, the split mode is 0 or less, there
            // is no setting, or the unit's school type has no stage list in xxlbdmcf; parts holds
            // the stage codes.
            if (DataState == null || DataState.ZXXCFMode <= 0 || setting == null || !JTableZXXCFHelper.xxlbdmcf.TryGetValue(setting.XXLBDM, out parts))
            {
                return string.Empty;
            }
            List<ModelJTableMapping> mappings = JTableContext.Instance.GetAllMapping();
            DataSet ds = AchieveDataSet();
            foreach (DataTable table in ds.Tables)
            {
                ModelJTableMapping mapping = mappings.Find(itor => string.Compare(itor.Sign, table.TableName, true) == 0);
                if (mapping == null)
                {
                    continue;
                }
                foreach (DataRow whole in table.Rows)
                {
                    // The whole-school row is the one whose zxxcfxxlb equals the unit's XXLBDM.
                    if (whole.Get<short>("zxxcfxxlb") != setting.XXLBDM)
                    {
                        continue;
                    }
                    List<DataRow> partRows = new List<DataRow>();
                    foreach (DataRow row in table.Rows)
                    {
                        short zxxcfxxlb = row.Get<short>("zxxcfxxlb");
                        // A stage row has a positive zxxcfxxlb found in parts and the same gjcf
                        // and reserved values as the whole-school row.
                        if (zxxcfxxlb > 0 && Array.IndexOf(parts, (int)zxxcfxxlb) >= 0
                            && row.Get<short>("gjcf") == whole.Get<short>("gjcf") && row.Get<int>("reserved") == whole.Get<int>("reserved"))
                        {
                            partRows.Add(row);
                        }
                    }
                    if (partRows.Count == 0)
                    {
                        continue;
                    }
                    foreach (ModelJTableMappingItem item in mapping.Items)
                    {
                        // Only data cells whose column exists in the table are summed.
                        if (!item.IsDataCell || string.IsNullOrEmpty(item.DataColumnName) || !table.Columns.Contains(item.DataColumnName))
                        {
                            continue;
                        }
                        double sum = 0;
                        foreach (DataRow row in partRows)
                        {
                            sum += row.Get<double>(item.DataColumnName);
                        }
                        // The tolerance is 0.01. Example: stage values 10 and 5.004 against a
                        // whole of 15 differ by 0.004 and pass; against 15.02 they differ by
                        // 0.016, and "t.col" is returned.
                        if (Math.Abs(sum - whole.Get<double>(item.DataColumnName)) > 0.01)
                        {
                            // The first mismatch found is returned, searching tables, then
                            // whole-school rows, then mapping items, in that order.
                            return table.TableName + "." + item.DataColumnName;
                        }
                    }
                }
            }
            return string.Empty;
        }

        #endregion
    }
}
