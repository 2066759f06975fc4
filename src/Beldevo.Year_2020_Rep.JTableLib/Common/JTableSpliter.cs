/*
 * Hosts a set of JTable child views that share one parent configuration plus one split table per
 * gjcf value, all held by a view model that is bound as DataContext. Init must run first, with a
 * setting flagged IsGJCFParent. It stores Setting, whose Child template CreateGJCFTable later
 * clones for every split table. Most public members fan out over viewModel.JTables(), casting each
 * child to IJTableBase. ShowData routes each incoming DataTable to the child matching its name,
 * zxxcfxxlb, gjcf and Reserved, and builds a new split table when none matches. Child cell edits
 * and view-model selection changes are re-raised with this control as sender, and Dispose detaches
 * and clears everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Data;
using System.Windows.Controls;
using System.Windows.Input;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.JTableLib.Common
{
    public partial class JTableSpliter : UserControl, IJTableBase, IDisposable
    {
        /// <summary>
        /// Owns the child collection (Items) and the panel the children live in; Dispose sets it to
        /// null, after which every member that reads it would throw.
        /// </summary>
        private JTableSpliterViewModel viewModel = null;
        /// <summary>
        /// The parent configuration stored by Init; CreateGJCFTable clones its Child, so Init must
        /// have run before any split table is created.
        /// </summary>
        private JTableSettingItem _Setting = null;

        /// <summary>
        /// 静态创建时参数按从左到右从上到下排序, 动态创建手动调用set参数
        /// </summary>
        public JTableSpliter()
        {
            InitializeComponent();
            // InitializeComponent must run first so that the named panel jTableOuter exists when
            // it is handed to the view model.
            viewModel = new JTableSpliterViewModel(this.jTableOuter);
            // The delete command removes nothing itself; DeleteGJCFCommandExecute only raises
            // OnGCJFDeleteHandler and leaves removal to the subscriber.
            viewModel.DeleteGJCFCommand = new GalaSoft.MvvmLight.Command.RelayCommand<JTableSettingItem>(this.DeleteGJCFCommandExecute);
            viewModel.CommandStringArg = new GalaSoft.MvvmLight.Command.RelayCommand<string>(this.CommandStringArgExecute);
            // Selection changes inside the view model are re-raised from this control through
            // viewModel_OnJTableSettingItemChangedHandler.
            viewModel.OnJTableSettingItemChangedHandler += viewModel_OnJTableSettingItemChangedHandler;
            this.MouseEnter += JTableSpliter_MouseEnter;
            this.DataContext = viewModel;
        }

        /// <summary>
        /// jtable单元格数据变更,响应最前端界面的子压表数据变更, 抛出事件给上层, 用于arap的界面逻辑
        /// </summary>
        public event EventHandler<JTableCellValueChanged> JTableCellValueChangedHandler;

        /// <summary>
        /// 界面删除trigger, 非静态jtable的删除请自行实现
        /// </summary>
        public event EventHandler<GJCFDeleteEventArgs> OnGCJFDeleteHandler;

        /// <summary>
        /// 当前jtable变更到某个子压表时触发
        /// </summary>
        public event EventHandler<JTableSettingItemArgs> OnJTableSettingItemChangedHandler;

        /// <summary>
        /// 当前jtable的Setting绑定的是非同级父类, 返回null
        /// </summary>
        public JTableSettingItem Setting
        {
            get { return _Setting; }
            set { _Setting = value; }
        }

        /// <summary>
        /// 非同级父类的所有国家拆分子压表配置
        /// </summary>
        public ObservableCollection<JTableSettingItem> Settings
        {
            get { return viewModel.Items; }
        }

        /// <summary>
        /// 得到各个压表的dataview data
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable[] AchieveData() { return viewModel.AchieveData(); }

        /// <summary>
        /// 导出excel
        /// </summary>
        /// <returns></returns>
        public System.IO.Stream[] AchieveExcel()
        {
            // A child may return several streams, so results are concatenated in child order
            // rather than one per child.
            var streams = new List<System.IO.Stream>();
            var uis = viewModel.JTables();
            for (var i = 0; i < uis.Count; i++)
            {
                streams.AddRange((uis[i] as IJTableBase).AchieveExcel());
            }
            return streams.ToArray();
        }

        /// <summary>
        /// 导出jtable, 传给外围集成到jtable外壳控件上
        /// </summary>
        /// <returns></returns>
        public UIElementCollection AchieveJTables() { return viewModel.JTables(); }

        /// <summary>
        /// 所有该表的错误标记
        /// </summary>
        public void ClearMark()
        {
            var uis = viewModel.JTables();
            foreach (var ui in uis)
            {
                (ui as IJTableBase).ClearMark();
            }
        }

        /// <summary>
        /// [Not implemented] clear the spliter cells value for input
        /// </summary>
        public void ClearWriteableCells() { }


        /// <summary>
        /// [Not implemented] clear the spliter cells value to zero
        /// </summary>
        public void ClearCellsTo0() { }

        /// <summary>
        /// 创建国家拆分, 创建单个然后调init
        /// </summary>
        /// <param name="sourcedqdm">地区代码</param>
        /// <param name="sourcedqmc">地区名称</param>
        /// <param name="sourcelsgxdm">历史关系代码</param>
        /// <param name="sourcelsgxmc">历史关系名称</param>
        /// <param name="gjcf">国家拆分</param>
        /// <param name="bzsm"></param>
        public void CreateGJCF(string sourcedqdm, string sourcedqmc, short sourcelsgxdm, string sourcelsgxmc, short gjcf, string bzsm)
        {
            JTable jtable = CreateGJCFTable(sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc, gjcf, bzsm);
            jtable.ShowData();
        }

        /// <summary>
        /// 删除国家拆分压表
        /// </summary>
        /// <param name="sourcedqdm"></param>
        /// <param name="sourcelsgxdm"></param>
        public void DelelteGJCF(string sourcedqdm, short sourcelsgxdm)
        {
            // Matches on a case-insensitive comparison of the region code plus an exact
            // history-relation code, as set on split tables by CreateGJCFTable.
            viewModel.RemoveChild(item => { return string.Compare(item.Setting.SourceDQDM, sourcedqdm, true) == 0 && item.Setting.SourceLSGXDM == sourcelsgxdm; });
        }

        /// <summary>
        /// 得到当前界面的JTable
        /// </summary>
        /// <returns></returns>
        public JTable GetSelectedJTable()
        {
            // The "as" cast yields null when nothing is selected or when the selection is not a
            // JTable.
            return viewModel.SelectedJTableBase as JTable;
        }

        /// <summary>
        /// 得到单个单元格的值
        /// </summary>
        /// <param name="datatableName"></param>
        /// <param name="dataColumnName"></param>
        /// <returns></returns>
        public object GetValue(string datatableName, string dataColumnName)
        {
            var uis = viewModel.JTables();
            // Only the first child is consulted; when Init ran first, that is the parent table it
            // added.
            return (uis[0] as IJTableBase).GetValue(datatableName, dataColumnName);
        }

        /// <summary>
        /// 初始化决定生成哪些国家拆分压表, 不同级别配置传参不一样
        /// </summary>
        /// <param name="setting"></param>
        public void Init(JTableSettingItem setting)
        {
            // A non-parent setting only shows a message box; Setting stays unchanged and no table
            // is added.
            if (setting.IsGJCFParent == false)
            {
                System.Windows.MessageBox.Show("不是非同级父类,不可初始化");
                return;
            }
            Setting = setting;
            var jtable = new JTable();

            //支持静态创建Listen, 动态创建返回JTable的引用自行调Listen挂载事件侦听
            if (Setting.ReadOnly == false)
            {
                // Read-only tables are never wired, so their edits are not forwarded through
                // JTableCellValueChangedHandler.
                jtable.JTableCellValueChangedHandler += ChildrenJTableCellValueChangedHandler;
            }
            jtable.Init(Setting);
            viewModel.AddChild(jtable);
            // Selects the parent table so that it is the one shown after initialisation.
            viewModel.SelectedSettingItem = jtable.Setting;
        }

        /// <summary>
        /// 标记单元格错误
        /// </summary>
        /// <param name="ZXXCFXXLB">子行行次类别 一个Spliter实例只支持一种</param>
        /// <param name="GJCF">国家拆分 此参数跳过, GJCF非0 则拆表一定是spliter parent, 否则有错误 先完成parent.Mark, 再完成child.Mark(ZXXCFXXLB, GJCF, Reserved, string[])</param>
        /// <param name="Reserved">预留</param>
        /// <param name="fieldCells">多个或者只有一个字段名,字段前面可以附加压表的名称 例:ZBSJ_BSC.JGMYYE </param>
        public bool Mark(Int16 ZXXCFXXLB, Int16 GJCF, Int16 Reserved, params string[] fieldCells)
        {
            foreach (var fieldCell in fieldCells)
            {
                // Example: "ZBSJ_BSC.JGMYYE" gives tableSign "ZBSJ_BSC" and fieldName "JGMYYE";
                // "JGMYYE" alone leaves tableSign empty; parts after the second are ignored.
                string[] splited = fieldCell.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                string tableSign = string.Empty, fieldName = string.Empty; 
                // Input such as "" or "." yields no parts after RemoveEmptyEntries and is skipped.
                if (splited.Length == 0) continue;
                switch (splited.Length)
                {
                    case 1:
                        fieldName = splited[0];
                        break;
                    default:
                        tableSign = splited[0];
                        fieldName = splited[1];
                        break;
                }

                // An empty tableSign matches every table name, so an unprefixed field is marked on
                // every child with the same zxxcfxxlb and Reserved.
                var filterView = viewModel.JTableFindAll(itor =>
                    (tableSign == string.Empty || itor.Setting.DataTableName == tableSign) &&
                    (itor.Setting.zxxcfxxlb == ZXXCFXXLB) &&
                    (itor.Setting.Reserved == Reserved));

                foreach (var jview in filterView)
                {
                    var jt = jview as IJTableBase;
                    // 传入的GJCF已经无效, itor has a child
                    if (jt.Setting.Child != null)
                    {
                        // A table whose setting has a Child is a parent, so it is marked with GJCF
                        // 0 instead of the caller's value; the whole fieldCell, prefix included,
                        // is passed on.
                        jt.Mark(ZXXCFXXLB, 0, Reserved, fieldCell);
                    }
                    else
                    {
                        jt.Mark(ZXXCFXXLB, GJCF, Reserved, fieldCell);
                    }
                }

            }
            // The result is true in every case, including when nothing matched.
            return true;
        }

        /// <summary>
        /// 本身没有子压表, 不处理,但可以让外界调用 因需要加载表结构
        /// </summary>
        public void RerenderDataToView()
        {
            var uis = viewModel.JTables();
            for (var i = 0; i < uis.Count; i++)
            {
                (uis[i] as IJTableBase).RerenderDataToView();
            }
        }

        /// <summary>
        /// 设置单个单元格的值
        /// </summary>
        /// <param name="datatableName"></param>
        /// <param name="dataColumnName"></param>
        /// <param name="value"></param>
        public void SetValue(string datatableName, string dataColumnName, object value)
        {
            var uis = viewModel.JTables();
            for (var i = 0; i < uis.Count; i++)
            {
                (uis[i] as IJTableBase).SetValue(datatableName, dataColumnName, value);
            }
        }

        /// <summary>
        /// 自动附加到view上面 虚拟数据跳过;  init里面创造CRUDEX不应该显示数据, 只是为了共享父类的方法, 动态创建不应该仅为了界面显示
        /// </summary>
        /// <param name="datas"></param>
        public void ShowData(params DataTable[] datas)
        {
            // With no data, each child reloads through its own parameterless ShowData.
            if (datas == null || datas.Length == 0)
            {
                var uis = viewModel.JTables();
                for (var i = 0; i < uis.Count; i++)
                {
                    var jtable = uis[i] as IJTableBase;
                    jtable.ShowData();
                }
            }
            else
            {
                DataTable data = null;
                Int16 zxxcfxxlb = 0, gjcf = 0;
                int Reserved = 0;
                string sourcedqdm = string.Empty; ;
                Int16 sourcelsgxdm = 0;

                var uis = viewModel.JTables();
                for (var j = 0; j < datas.Length; j++)
                {
                    data = datas[j];
                    // The routing keys are read from row 0 only, so each table is assumed to
                    // belong to one split.
                    zxxcfxxlb = data.Achieve<Int16>(0, "zxxcfxxlb");
                    gjcf = data.Achieve<Int16>(0, "gjcf");
                    Reserved = data.Achieve<int>(0, "reserved");
                    sourcedqdm = data.Achieve<string>(0, "sourcedqdm");
                    sourcelsgxdm = data.Achieve<Int16>(0, "sourcelsgxdm");
                    // Every incoming gjcf is reported to the shared context before routing.
                    JTableContext.Instance.SetMaxGJCFID(gjcf);

                    // Stays true when no existing child matches all four keys, which triggers
                    // creation of a new split table below.
                    var createGJCF = true;
                    for (var i = 0; i < uis.Count; i++)
                    {
                        var jtable = uis[i] as IJTableBase;
                        // 国家拆分的压表为gjcfs的结构, 隐藏gjcf为0的
                        if (jtable.Setting.DataTableName == data.TableName &&
                            jtable.Setting.zxxcfxxlb == zxxcfxxlb &&
                            jtable.Setting.gjcf == gjcf &&
                            jtable.Setting.Reserved == Reserved)
                        {
                            jtable.ShowData(data);
                            createGJCF = false;
                            // Only the first matching child receives the data.
                            break; //同一个Spiter不同则压表只有一个page有数据 选择匹配的地区
                        }
                    }

                    if (createGJCF)
                    {
                        // The region and relation display names are looked up from their codes
                        // through the context; they are used only for labels on the new table.
                        var sourcedqmc = JTableContext.Instance.DataAchieve.GJCFDQMC(sourcedqdm);
                        var sourcelsgxmc = JTableContext.Instance.DataAchieve.GJCFLSGX(sourcelsgxdm);
                        var bzsm = data.Achieve<string>(0, "bzsm");
                        JTable jtable = CreateGJCFTable(sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc, gjcf, bzsm);
                        jtable.ShowData(data);
                    }
                }
            }
        }

        /// <summary>
        /// 让外界切换展示哪个<带国家拆分的压表
        /// </summary>
        /// <param name="item"></param>
        public void Switch(JTableSettingItem item)
        {
            viewModel.SelectedSettingItem = item;
        }

        /// <summary>
        /// 让外界切换展示哪个<带国家拆分的压表
        /// </summary>
        /// <param name="tablename"></param>
        /// <param name="zxxcfxxlb"></param>
        public void Switch(string tablename, Int16 ZXXCFXXLB, Int16 GJCF, Int16 Reserved)
        {
            // With GJCF > 0, a parent item (Child set, gjcf 0) also qualifies; otherwise gjcf must
            // equal GJCF. Example: Switch(t, 1, 3, 0) accepts t's parent item or its split with
            // gjcf 3, and selects whichever item Find returns.
            var result = viewModel.Items.Find(itor =>
            {
                return
                    itor.DataTableName == tablename &&
                    (itor.zxxcfxxlb == ZXXCFXXLB) &&
                    (((itor.Child != null && itor.gjcf == 0 && GJCF > 0) || //自压表为0 强行切换到1
                    (GJCF > 0 && itor.gjcf == GJCF || GJCF == 0 && itor.gjcf == GJCF)) &&  // 只展示国家拆分给外围
                    itor.Reserved == Reserved);
            });
            // When nothing matches, the current selection is left as it is.
            if (result != null)
            {
                viewModel.SelectedSettingItem = result;
            }
        }

        private void ChildrenJTableCellValueChangedHandler(object sender, JTableCellValueChanged e)
        {
            // Re-raised with this control as sender, so listeners see the spliter rather than the
            // individual child table.
            if (JTableCellValueChangedHandler != null)
                JTableCellValueChangedHandler(this, e);
        }

        private void CommandStringArgExecute(string cmd)
        {
            switch (cmd)
            {
                case "deletegjcf":
                    break;
                default:
                    break;
            }
        }

        private JTable CreateGJCFTable(string sourcedqdm, string sourcedqmc, short sourcelsgxdm, string sourcelsgxmc, short gjcf, string bzsm)
        {
            // Every split table works on a clone of the parent's Child template, so edits to one
            // split's setting do not touch the template.
            var gjcfSetting = this.Setting.Child.Clone() as JTableSettingItem;
            // Name must be built before Name2 is overwritten on the next line. Example: code "A1",
            // relation 2, zxxcfxxlb 5, Name2 "T" gives "[5]TA1-2"; XXLBDM replaces zxxcfxxlb when
            // zxxcfxxlb is 0 or below.
            gjcfSetting.Name = string.Format("[{2}]{3}{0}-{1}", sourcedqdm, sourcelsgxdm, gjcfSetting.zxxcfxxlb > 0 ? gjcfSetting.zxxcfxxlb : gjcfSetting.XXLBDM, gjcfSetting.Name2);
            gjcfSetting.Name2 = string.Format("{0}-{1}-{2}", gjcfSetting.Name2, sourcedqdm, sourcelsgxdm);
            gjcfSetting.SourceDQDM = sourcedqdm;
            gjcfSetting.SourceDQMC = sourcedqmc;
            gjcfSetting.SourceLSGXDM = sourcelsgxdm;
            gjcfSetting.SourceLSGXMC = sourcelsgxmc;
            gjcfSetting.BZSM = bzsm;
            gjcfSetting.gjcf = gjcf;

            //get unity model 方便显示
            var lsgxs = new List<string>();
            // Example: name "X" with code 3 gives "X-3"; an empty name with code 0 gives "".
            if (!string.IsNullOrEmpty(sourcelsgxmc)) lsgxs.Add(sourcelsgxmc);
            if (sourcelsgxdm > 0) lsgxs.Add(sourcelsgxdm.ToString());
            gjcfSetting.LSGX = string.Join("-", lsgxs);

            var jtable = new JTable();
            //支持静态创建Listen, 动态创建返回JTable的引用自行调Listen挂载事件侦听
            if (gjcfSetting.ReadOnly == false)
            {
                jtable.JTableCellValueChangedHandler += ChildrenJTableCellValueChangedHandler;
            }
            jtable.Init(gjcfSetting);
            // The table is added without loading data; CreateGJCF and ShowData call ShowData on
            // the returned table themselves.
            viewModel.AddChild(jtable);
            return jtable;
        }

        private void DeleteGJCFCommandExecute(JTableSettingItem item)
        {
            // A null item, or having no subscribers, means nothing happens.
            if (item == null) return;
            if (OnGCJFDeleteHandler != null)
            {
                var arg = new GJCFDeleteEventArgs();
                arg.Item = item;
                OnGCJFDeleteHandler(this, arg);
            }
        }

        void JTableSpliter_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering gives the control keyboard focus.
            var spliter = sender as JTableSpliter;
            spliter.Focus();
        }

        void viewModel_OnJTableSettingItemChangedHandler(object sender, JTableSettingItemArgs e)
        {
            if (OnJTableSettingItemChangedHandler != null)
                OnJTableSettingItemChangedHandler(this, e);
        }

        public void Dispose()
        {
            if (viewModel != null)
            {
                var jtables = viewModel.GetAllTables();
                for (var i = 0; i < jtables.Count; i++)
                {
                    var jtable = jtables[i];
                    // Each child is unsubscribed before it is disposed, so no further edits reach
                    // this control.
                    jtable.JTableCellValueChangedHandler -= ChildrenJTableCellValueChangedHandler;
                    jtable.Dispose();
                    jtable = null;
                }
                // The panel is cleared and released through both the view model's reference and
                // this control's reference.
                this.viewModel.jTableOuter.Children.Clear();
                this.viewModel.jTableOuter = null;
                this.jTableOuter.Children.Clear();
                this.jTableOuter = null;

                this.MouseEnter -= JTableSpliter_MouseEnter;
                this.viewModel.OnJTableSettingItemChangedHandler -= viewModel_OnJTableSettingItemChangedHandler;
                // Settings returns viewModel.Items, so these two calls clear the same collection.
                this.Settings.Clear();
                this.viewModel.Items.Clear();
                // With the view model null, the guard above makes a second Dispose do nothing.
                this.viewModel = null;
            }
        }
    }
}
