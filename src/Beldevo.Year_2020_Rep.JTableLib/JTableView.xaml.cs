/*
 * Hosts a set of spreadsheet tables inside a WPF user control and routes its state through a view
 * model, which becomes the control's DataContext. The constructor wires the load, unload and key
 * events, the view model's property and setting-change events and a string-argument command. It
 * also subscribes to a shared context's reporter-change event. Setting IsOpenContrast checks the
 * comparer for a prior-year setting: it shows a message and stops when none exists, loads
 * comparison data when turned on, and restores the original data when turned off. ShowCellToolTip
 * places a lookup tooltip over a cell by adding up the sizes of the frozen and scrolled-in columns
 * and rows that precede it.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;

using GemBox.Spreadsheet;
using GrapeCity.Windows.SpreadSheet.Data;
using GrapeCity.Windows.SpreadSheet.UI;

using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Year_2020_Rep.DataTransService;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.FormulaService;
using GalaSoft.MvvmLight.Command;
using GrapeCity.Windows.SpreadSheet;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibCollection;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    public delegate void InitLastYearData();

    /// <summary>
    /// JTableView.xaml 的交互逻辑
    /// </summary>
    public partial class JTableView : UserControl, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Built in the constructor around the XAML element jTableOuter and assigned as
        /// DataContext, so bindings in the view resolve against it.
        /// </summary>
        public JTableViewViewModel viewModel;

        log4net.ILog log = log4net.LogManager.GetLogger(typeof(JTableView));

        public InitLastYearData initLastData;

        public bool BackGroundMode = false; //标记是否是用行业
        #region 实例变量

        #region 全局导读后台数据

        private bool _IsFinalAccounts = true;
        public bool IsFinalAccounts
        {
            get { return _IsFinalAccounts; }
            set
            {
                // The value is stored before FinalAccount runs, so that method sees the new value;
                // it runs on every set, even when the value is unchanged.
                _IsFinalAccounts = value;
                FinalAccount();
                
            }
        }

        #endregion

        #region 隐藏表标志

        private bool _IsGx = false;

        #endregion

        #region 是否允许接收数据上推

        private bool _IsJsdrEnable = true;
        public bool IsJsdrEnable
        {
            get
            {
                return _IsJsdrEnable;
            }
            set
            {
                _IsJsdrEnable = value;
                // Notification fires on every set, including sets that do not change the value.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsJsdrEnable"));
            }
        }

        #endregion

        #region 是否开启对比模式

        //开启对比
        private bool _IsOpenContrast;

        public bool IsOpenContrast
        {
            get
            {
                return _IsOpenContrast;
            }
            set
            {

                string errorMessage = "请先在对比设置中选择去年账套！";


                // The default message is replaced only when the database option is OutPublishWeb.
                if (ConnectionManager.Instance.DataBaseOption == Model.Enums.DataBaseOptions.OutPublishWeb)
                {

                    errorMessage = "请在对比设置中选择上年数据文件！";
                }

                // Enabling without comparer settings returns before the field is stored or
                // PropertyChanged is raised, so the previous state and bound controls stay as they
                // were.
                if (value && !JTableDataComparer.isHavedSetting())
                {

                    System.Windows.MessageBox.Show(errorMessage);
                    return;
                }
                // Turning comparison off skips the settings check entirely.
                _IsOpenContrast = value;
                if (value)
                {
                    if (JTableDataComparer.isHavedSetting())
                    {

                        // When enabled, comparison data is loaded through setCompareData with a
                        // null argument.
                        setCompareData(null);

                    }else{
                        System.Windows.MessageBox.Show(errorMessage);
                    }
                }
                else
                {

                    // Leaving comparison mode puts the original cell data back through
                    // restoreOrgData.
                    restoreOrgData();

                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOpenContrast"));
            }
        }

        #endregion

        #region 是否开启提示气泡

        private bool _TooltipChecked;

        /// <summary>
        /// Plain storage with no change notification; ShowCellToolTip returns at once while this is
        /// false.
        /// </summary>
        public bool TooltipChecked
        {
            get
            {
                return _TooltipChecked;
            }
            set
            {
                _TooltipChecked = value;
            }
        }

        //1 引用数据提示
        private ToolTip CellToolTip = new ToolTip()
        {
            Placement = System.Windows.Controls.Primitives.PlacementMode.Relative,
        };

        private bool backTooltipState;

        #endregion

        #region 是否正在执行保存操作

        private bool isNowSave;

        #endregion

        #region 当前JTable的双击定位

        private double dwWidth;
        private double dmWidth;

        #endregion

        #region 输出到excel的行列

        private string[] postion;

        #endregion

        #region 数据对比对象

        private IJTableDataComparable _JTableDataComparer;

        public IJTableDataComparable JTableDataComparer
        {
            get { return _JTableDataComparer; }
            set { _JTableDataComparer = value; }
        }

        #endregion
        #region 添加统计规则成功后的事件
        private System.Collections.Generic.List<OrgValue> orgDataList = new System.Collections.Generic.List<OrgValue>();
        private string defaultStyleName = "";
        #endregion
        #endregion

        #region 保存正在查看单位数据的参数，并转换到单位，任务变更及单位变更都要更改该参数
        private bool isStandalone = true;
        #endregion

        private IJTableCollection jtableCollection;

        private JTableReporterFloating ReporterFloating;

        private Dictionary<string, string> backFormula = new Dictionary<string, string>();

        public JTableView()
        {

            // InitializeComponent must run first, because jTableOuter is a XAML-named element that
            // stays null until then and is passed to the view model below.
            InitializeComponent();

            Loaded += JTableView_Loaded;
            Unloaded += JTableView_Unloaded;
            KeyDown += JTableView_KeyDown;
            viewModel = new JTableViewViewModel(jTableOuter);

            viewModel.PropertyChanged += viewModel_PropertyChanged;

            viewModel.CommandStringArg = new RelayCommand<string>(CommandStringArgExecute);

            viewModel.OnJTableSettingItemChangedHandler += viewModel_OnJTableSettingItemChangedHandler;

            this.DataContext = viewModel;

            jtableCollection = new JTableCollection();

            // The singleton context keeps a reference to this control through this handler until
            // it is unsubscribed.
            JTableContext.Instance.OnReporterInfoWillChangeHandler += Instance_OnReporterInfoWillChangeHandler;
        }

        #region [1]公共事件

        #region 画面刷新及更改期间的事件

        public event EventHandler<GJCFEventArgs> OnCreatingGJCFHandler;
        public event EventHandler<GJCFEventArgs> OnEditingGJCFHandler;
        public event Action<object, JTableSetting> OnDataClearHandler;
        public event Action<object, JTableSetting> OnDataCompareSettingHandler;
        public event Action<object, JTableSetting> OnDataDbReasonHandler;
        public event Action<object, JTableSetting> OnLookupMergedSchoolHandler;
        public event Action<object, string, List<GenericKV<string, ExcelFile, string>>> OnPrintHandler;
        public event Action<object, string, List<GenericKV<string, ExcelFile, string>>> OnPrintPreviewHandler;
        public event EventHandler<VaildInfoEventArgs> OnVaildInfoShowHandler;
        public event Action<object, JTableSetting> OnZXXCFModeSwitchedHandler;
        #endregion

        #endregion

        #region [2]私有字段

        #region 后台数据显示标签

        //强助记下后台数据显示
        private List<IJTableBase> jtableBaseList = new List<IJTableBase>();

        #endregion

        #region 本位币单位不可更改

        private bool isDBState = false;
        #endregion

        #region 进入弹出框样式

        private int currentDBColumn;

        #endregion

        #region cell时间进入数据

        private CellEventArgs currentCellArgs;

        #endregion

        #region 滚动条表格隐藏

        private bool isSelectedTree = false;

        #endregion

        #endregion

        #region [3]公共方法

        #region 创建气泡提示

        /// <summary>
        /// Returns without showing anything when tooltips are off, no table is selected or the cell
        /// has no tooltip text. Otherwise it opens the shared tooltip relative to the selected
        /// table.
        /// </summary>
        public void ShowCellToolTip(int row, int column)
        {
            if (!TooltipChecked)
                return;
            var jtable = viewModel.SelectedJTable;
            if (jtable == null)
                return;
            // Closes any tooltip still showing from an earlier cell before the lookup, so a cell
            // with blank text leaves no tooltip open.
            CellToolTip.IsOpen = false;
            string tooltipStr = JTableSettingHelper.Instance.GetTooltip2(jtable.Setting.Sign, row, column);
            if (string.IsNullOrWhiteSpace(tooltipStr))
                return;

            CellToolTip.Content = TooltipStrAddWrap(tooltipStr);
            double widthOffset = 0;
            // The column is swapped for the one the helper reports, so the horizontal offset is
            // measured to that column rather than the one passed in.
            column = JTableSettingHelper.Instance.GetTooltipShowColumn(jtable.Setting.Sign, row, column);
            int startColumn = jtable.View.GetViewportLeftColumn(0);
            if (column > 0)
            {
                // Adds up frozen columns and columns from the viewport's left edge on; columns
                // scrolled off to the left are skipped. Example: 2 frozen columns, startColumn 5,
                // column 7 gives the widths of columns 0, 1, 5 and 6.
                for (int i = 0; i < column; i++)
                {
                    //冻结列及视图左列之后的列
                    if (i < jtable.ActiveSheet.FrozenColumnCount || i >= startColumn)
                        widthOffset += jtable.ActiveSheet.Columns[i].ActualWidth;
                }
            }
            double heightOffset = 0;
            // Uses the top row of the row viewport the active cell is in, so scrolled-away rows
            // are left out.
            int startRow = jtable.View.GetViewportTopRow(jtable.GetActiveRowViewportIndex());
            //添加冻结表冻结行的高度
            if (startRow > 0)
            {
                // Frozen row heights are added only when the viewport starts below row 0.
                for (int i = 0; i < jtable.ActiveSheet.FrozenRowCount; i++)
                {
                    if (jtable.ActiveSheet.Rows[i].ActualVisible)
                    {
                        heightOffset += jtable.ActiveSheet.Rows[i].ActualHeight + 0.5;
                    }

                }
            }
            // The loop includes the target row itself, so the tooltip lands below the cell's
            // bottom edge. Each visible row adds 0.5 extra. Example: startRow 3, row 4, both 20
            // high and visible, gives 41 plus any frozen rows; hidden rows add nothing.
            for (int i = startRow; i <= row; i++)
            {
                if (jtable.ActiveSheet.Rows[i].ActualVisible)
                {
                    heightOffset += jtable.ActiveSheet.Rows[i].ActualHeight + 0.5;
                }

            }


            CellToolTip.Background = new SolidColorBrush(Color.FromRgb(0xFE, 0xEE, 0xBD));
            // With Relative placement, both offsets are measured from the table's top-left corner.
            CellToolTip.PlacementTarget = jtable;
            CellToolTip.HorizontalOffset = widthOffset;
            CellToolTip.VerticalOffset = heightOffset;
            CellToolTip.IsOpen = true;
        }

        #endregion
        #endregion
    }
}
