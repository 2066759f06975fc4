/*
 * Manages cross-level split groups across the JTableSpliter controls of the view, and also covers
 * read-only display, loading by year and setting, loading a DataSet into the tables, and marking
 * the cells named by a validation tip. Split items in every spliter are keyed by the pair
 * SourceDQDM plus SourceLSGXDM, and the mode in JTableContext.Instance.DataState.ZXXCFMode decides
 * which spliters a create or edit touches. In full split mode a spliter's Setting.zxxcfxxlb
 * separates the current user's own layer (equal to Setting.XXLBDM) from the target group passed in
 * by the caller. After any structural change the methods redraw the tree via RenderJTableTree and
 * re-attach Instance_OnCellSelectedHandler to every table, since the set of tables may have
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Collections.ObjectModel;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using log4net;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Year_2020_Rep.JTableLibCollection;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// JTableView.xaml 的交互逻辑
    /// </summary>
    public partial class JTableView : System.Windows.Controls.UserControl, System.IDisposable, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Moves the currently selected split group from its old region and relationship key to a
        /// new one, and also sets the remark text on it; in full split mode it may delete, create
        /// or rename items in the user's own layer, then saves through OnlySave and reports success
        /// only when the save returns true.
        /// </summary>
        public void EditGJCFGroup(short zxxcfxxlb, string sourcedqdm, string sourcedqmc, short sourcelsgxdm, string sourcelsgxmc, string bzsm)
        {
            // The old key is read from the selection before anything changes, because every later
            // loop matches on it and the rename loops overwrite it.
            string oldsourcedqdm = viewModel.SelectedJTable.Setting.SourceDQDM;
            short oldsourcelsgxdm = viewModel.SelectedJTable.Setting.SourceLSGXDM;
            //修改备注信息以及回写表
            for (int i = 0; i < viewModel.JTables().Count; i++)
            {
                if (viewModel.JTables()[i] is JTableSpliter)
                {
                    JTableSpliter spliter = viewModel.JTables()[i] as JTableSpliter;

                    ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                    // Collects every item in this spliter with the old key; the remark is written
                    // here, before the duplicate check below, so it stays changed even when that
                    // check shows a message and returns.
                    List<JTableSettingItem> matchingSettings = settings.FindAll(item => item.SourceDQDM == oldsourcedqdm && item.SourceLSGXDM == oldsourcelsgxdm);
                    foreach (var matchingSetting in matchingSettings)
                    {
                        matchingSetting.BZSM = bzsm;
                    }
                }
            }
            // In multi and current split modes every spliter carries the same groups, so the edit
            // is applied to all of them alike.
            if (JTableContext.Instance.DataState.ZXXCFMode == (short)Mode.MultiCFMode || JTableContext.Instance.DataState.ZXXCFMode == (short)Mode.CurrentCFMode)
            {
                UIElementCollection uiele = viewModel.JTables();
                //检查是不是已经存在该地区的跨级拆分
                bool exist = false;
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        // Only the first spliter that is unlayered (0) or belongs to the user's
                        // own layer is checked, because the loop breaks after it.
                        if (spliter.Setting.zxxcfxxlb == 0 || spliter.Setting.zxxcfxxlb == JTableContext.Instance.Setting.XXLBDM)
                        {
                            ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                            // An item only counts as a conflict if it holds the new key but not
                            // the old one, so saving with an unchanged key passes; for example,
                            // old and new both 110000/1 match the same item, the last clause is
                            // false and exist stays false.
                            exist = settings.Exists(item => item.SourceDQDM == sourcedqdm && item.SourceLSGXDM == sourcelsgxdm && (item.SourceDQDM != oldsourcedqdm || item.SourceLSGXDM != oldsourcelsgxdm));
                            break;
                        }
                    }
                }
                if (exist)
                {
                    System.Windows.MessageBox.Show(string.Format("已经存在地区【{0}-{1}】，隶属关系【{2}-{3}】的非同级拆分", sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc));
                    return;
                }
                //执行修改
                for (int i = 0; i < uiele.Count; i++)
                {
                    // Spliters are taken with as, so the other table controls in the collection
                    // are skipped by the null check.
                    JTableSpliter spliter = uiele[i] as JTableSpliter;
                    if (spliter != null)
                    {
                        foreach (var t in spliter.Settings)
                        {
                            if (t.SourceDQDM == oldsourcedqdm && t.SourceLSGXDM == oldsourcelsgxdm)
                            {
                                t.SourceDQDM = sourcedqdm;
                                t.SourceDQMC = sourcedqmc;
                                t.SourceLSGXDM = sourcelsgxdm;
                                t.SourceLSGXMC = sourcelsgxmc;
                                // Name2 must contain the suffix "-oldDQDM-oldLSGXDM"; everything
                                // before its last occurrence is kept and a new suffix is appended,
                                // e.g. "T-110000-1" with new key 120000/2 becomes "T-120000-2"; if
                                // the suffix is absent LastIndexOf gives -1 and Remove throws.
                                string namePrefix = t.Name2.Remove(t.Name2.LastIndexOf(string.Format("-{0}-{1}", oldsourcedqdm, oldsourcelsgxdm)));
                                t.Name2 = string.Format("{0}-{1}-{2}", namePrefix, sourcedqdm, sourcelsgxdm);
                            }
                        }
                        // Each spliter redraws after its items are renamed so the view shows the
                        // new names.
                        spliter.RerenderDataToView();
                    }
                }
            }
            else if (JTableContext.Instance.DataState.ZXXCFMode == (short)Mode.FullCFMode)
            {
                // In full split mode groups are separated by layer: the zxxcfxxlb argument selects
                // the target group, and Setting.XXLBDM marks the user's own layer.
                UIElementCollection uiele = viewModel.JTables();
                //检查是不是已经存在该地区的跨级拆分
                bool exist = false;
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        // The duplicate check looks only at the first spliter of the target layer.
                        if (spliter.Setting.zxxcfxxlb == zxxcfxxlb)
                        {
                            ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                            exist = settings.Exists(item => item.SourceDQDM == sourcedqdm && item.SourceLSGXDM == sourcelsgxdm && (item.SourceDQDM != oldsourcedqdm || item.SourceLSGXDM != oldsourcelsgxdm));
                            break;
                        }
                    }
                }
                if (exist)
                {
                    System.Windows.MessageBox.Show(string.Format("已经存在地区【{0}-{1}】，隶属关系【{2}-{3}】的非同级拆分", sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc));
                    return;
                }

                //检查是否存在多级拆分组，存在就不删除，不存在就先删除然后重新
                //执行修改
                bool curZXXCFExist = false;
                // Looks for the old key in spliters that are neither the user's own layer nor the
                // target layer; the loop stops at the first one that still uses it.
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        if (spliter.Setting.zxxcfxxlb != JTableContext.Instance.Setting.XXLBDM && spliter.Setting.zxxcfxxlb != zxxcfxxlb)
                        {
                            ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                            curZXXCFExist = settings.Exists(item => item.SourceDQDM == oldsourcedqdm && item.SourceLSGXDM == oldsourcelsgxdm);
                            if (curZXXCFExist) break;
                        }
                    }
                }
                // The user's own copy of the old split is deleted only when no other group still
                // refers to the old key, otherwise that copy is kept for those groups.
                if (!curZXXCFExist)
                {
                    for (int i = 0; i < uiele.Count; i++)
                    {
                        if (uiele[i] is JTableSpliter)
                        {
                            JTableSpliter spliter = uiele[i] as JTableSpliter;
                            if (spliter.Setting.zxxcfxxlb == JTableContext.Instance.Setting.XXLBDM)
                                spliter.DelelteGJCF(oldsourcedqdm, oldsourcelsgxdm);
                        }
                    }
                }
                //创建ID
                Int64 gjcfid = JTableContext.Instance.IncreaseMaxGJCFID();
                // Records whether the user's own layer already has an item with the new key; as
                // with the duplicate checks, only the first own-layer spliter is inspected.
                bool existSelf = false;
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        if (spliter.Setting.zxxcfxxlb == JTableContext.Instance.Setting.XXLBDM)
                        {
                            ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                            existSelf = settings.Exists(item => item.SourceDQDM == sourcedqdm && item.SourceLSGXDM == sourcelsgxdm);
                            break;
                        }
                    }
                }
                // In the user's own layer, an existing new key leads to renaming any remaining
                // old-key items; otherwise a fresh split is created there with the new id, cast to
                // short.
                for (int i = 0; i < uiele.Count; i++)
                {
                    JTableSpliter spliter = uiele[i] as JTableSpliter;
                    if (spliter != null)
                    {
                        if (spliter.Setting.zxxcfxxlb == JTableContext.Instance.Setting.XXLBDM)
                        {
                            if (existSelf)
                            {
                                foreach (var t in spliter.Settings)
                                {
                                    if (t.SourceDQDM == oldsourcedqdm && t.SourceLSGXDM == oldsourcelsgxdm)
                                    {
                                        t.SourceDQDM = sourcedqdm;
                                        t.SourceDQMC = sourcedqmc;
                                        t.SourceLSGXDM = sourcelsgxdm;
                                        t.SourceLSGXMC = sourcelsgxmc;
                                        string namePrefix = t.Name2.Remove(t.Name2.LastIndexOf(string.Format("-{0}-{1}", oldsourcedqdm, oldsourcelsgxdm)));
                                        t.Name2 = string.Format("{0}-{1}-{2}", namePrefix, sourcedqdm, sourcelsgxdm);
                                    }
                                }
                                spliter.RerenderDataToView();
                            }
                            else
                            {
                                spliter.CreateGJCF(sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc, (short)gjcfid, bzsm);
                            }
                        }
                    }
                }

                //修改备注
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        if (spliter.Setting.zxxcfxxlb == zxxcfxxlb)
                        {
                            foreach (var t in spliter.Settings)
                            {
                                if (t.SourceDQDM == oldsourcedqdm && t.SourceLSGXDM == oldsourcelsgxdm)
                                {
                                    t.SourceDQDM = sourcedqdm;
                                    t.SourceDQMC = sourcedqmc;
                                    t.SourceLSGXDM = sourcelsgxdm;
                                    t.SourceLSGXMC = sourcelsgxmc;
                                    string namePrefix = t.Name2.Remove(t.Name2.LastIndexOf(string.Format("-{0}-{1}", oldsourcedqdm, oldsourcelsgxdm)));
                                    t.Name2 = string.Format("{0}-{1}-{2}", namePrefix, sourcedqdm, sourcelsgxdm);
                                }
                            }
                            spliter.RerenderDataToView();
                        }
                    }
                }
            }
            // The tree is redrawn before saving so it lists the renamed or created split groups.
            RenderJTableTree();
            bool saved = OnlySave();
            //重置单元格转移事件
            List<JTable> alltables = viewModel.GetAllTables();
            foreach (JTable table in alltables)
            {
                // Removing the handler before adding it leaves exactly one subscription per table,
                // both for tables that were already hooked and for new ones; removing a handler
                // that is not attached does nothing.
                table.CellEnterEvent -= Instance_OnCellSelectedHandler;
                table.CellEnterEvent += Instance_OnCellSelectedHandler;
            }
            if (saved)
                System.Windows.MessageBox.Show("保存成功！");
        }


        /// <summary>
        /// Creates a split group for a region and relationship key, choosing the spliters by mode
        /// the same way EditGJCFGroup does, then writes the remark on every matching item and
        /// refreshes the tree and handlers; unlike the edit it does not save.
        /// </summary>
        public void GreateGJCFGroup(short zxxcfxxlb, string sourcedqdm, string sourcedqmc, short sourcelsgxdm, string sourcelsgxmc,string bzsm)
        {
            if (JTableContext.Instance.DataState.ZXXCFMode == (short)Mode.MultiCFMode || JTableContext.Instance.DataState.ZXXCFMode == (short)Mode.CurrentCFMode)
            {
                UIElementCollection uiele = viewModel.JTables();
                //检查是不是已经存在该地区的跨级拆分
                bool exist = false;
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        // Only the first unlayered or own-layer spliter is checked; any item with
                        // the new key there blocks the creation.
                        if (spliter.Setting.zxxcfxxlb == 0 || spliter.Setting.zxxcfxxlb == JTableContext.Instance.Setting.XXLBDM)
                        {
                            ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                            exist = settings.Exists(item => item.SourceDQDM == sourcedqdm && item.SourceLSGXDM == sourcelsgxdm);
                            break;
                        }
                    }
                }
                if (exist)
                {
                    System.Windows.MessageBox.Show(string.Format("已经存在地区【{0}-{1}】，隶属关系【{2}-{3}】的非同级拆分", sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc));
                    return;
                }
                //执行创建
                Int64 gjcfid = JTableContext.Instance.IncreaseMaxGJCFID();
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        (uiele[i] as JTableSpliter).CreateGJCF(sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc, (short)gjcfid,bzsm);
                    }
                }
            }
            else if (JTableContext.Instance.DataState.ZXXCFMode == (short)Mode.FullCFMode)
            {
                UIElementCollection uiele = viewModel.JTables();
                //检查是不是已经存在该地区的跨级拆分
                bool exist = false;
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        // In full split mode the duplicate check is limited to the first spliter
                        // of the target layer.
                        if (spliter.Setting.zxxcfxxlb == zxxcfxxlb)
                        {
                            ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                            exist = settings.Exists(item => item.SourceDQDM == sourcedqdm && item.SourceLSGXDM == sourcelsgxdm);
                            break;
                        }
                    }
                }
                if (exist)
                {
                    System.Windows.MessageBox.Show(string.Format("已经存在地区【{0}-{1}】，隶属关系【{2}-{3}】的非同级拆分", sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc));
                    return;
                }
                //检查是否存在现行拆分--如果是当前用户的组，则必须存在，否则就会当前层产生cfid来匹配
                bool curZXXCFExist = false;
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        // Checks whether the user's own layer already holds this key, so the
                        // own-layer split is created once and not duplicated when another target
                        // layer adds the same region.
                        if (spliter.Setting.zxxcfxxlb == JTableContext.Instance.Setting.XXLBDM)
                        {
                            ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                            curZXXCFExist = settings.Exists(item => item.SourceDQDM == sourcedqdm && item.SourceLSGXDM == sourcelsgxdm);
                            break;
                        }
                    }
                }
                //执行创建
                Int64 gjcfid = JTableContext.Instance.IncreaseMaxGJCFID();
                // The own layer receives the split only when it is missing, and it uses the same
                // id as the target layer created below.
                if (!curZXXCFExist)
                {
                    for (int i = 0; i < uiele.Count; i++)
                    {
                        if (uiele[i] is JTableSpliter)
                        {
                            JTableSpliter spliter = uiele[i] as JTableSpliter;
                            if (spliter.Setting.zxxcfxxlb == JTableContext.Instance.Setting.XXLBDM)
                                spliter.CreateGJCF(sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc, (short)gjcfid, bzsm);
                        }
                    }
                }
                //统一创建其余组
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        // Every spliter of the target layer gets the new split, whether or not the
                        // own layer already had it.
                        if (spliter.Setting.zxxcfxxlb == zxxcfxxlb)
                        {
                            spliter.CreateGJCF(sourcedqdm, sourcedqmc, sourcelsgxdm, sourcelsgxmc, (short)gjcfid, bzsm);
                        }
                    }
                }
            }

            // The remark is applied after creation so that it also reaches the items CreateGJCF
            // just added in every spliter.
            for (int i = 0; i < viewModel.JTables().Count; i++)
            {
                if (viewModel.JTables()[i] is JTableSpliter)
                {
                    JTableSpliter spliter = viewModel.JTables()[i] as JTableSpliter;

                    ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                    List<JTableSettingItem> matchingSettings = settings.FindAll(item => item.SourceDQDM == sourcedqdm && item.SourceLSGXDM == sourcelsgxdm);

                    foreach (var t in matchingSettings)
                    {
                        t.BZSM = bzsm;
                    }
                }
            }

            //UI刷新
            RenderJTableTree();
            //重置单元格转移事件
            List<JTable> alltables = viewModel.GetAllTables();
            foreach (JTable table in alltables)
            {
                table.CellEnterEvent -= Instance_OnCellSelectedHandler;
                table.CellEnterEvent += Instance_OnCellSelectedHandler;
            }
        }




        /// <summary>
        /// Opens the view read-only, hides the editing and tool buttons, builds the table items
        /// with jtableCollection.Get from the shared context, and fills them from the given
        /// DataSet.
        /// </summary>
        public void JBDJShow(JTableSetting setting, DataSet dataset)
        {
            viewModel.ReadOnly = true;
            viewModel.JSDRVisible = false;
            viewModel.YZSNSVisible = false;
            viewModel.OpenContrastVisible = false;
            viewModel.OpenToolTipVisible = false;
            viewModel.FinalAccountsVisible = false;
            viewModel.GJCFBtnVisible = false;
            viewModel.DataState = JTableContext.Instance.DataState;
            // The items are built from the shared reporter setting and data state, so those must
            // be set on JTableContext.Instance before the call.
            var items = jtableCollection.Get(JTableContext.Instance.ReporterSetting, setting, JTableContext.Instance.DataState);
            // InitView runs before LoadData because LoadData walks viewModel.JTables() and selects
            // viewModel.Items[0].
            InitView(items, setting);
            LoadData(dataset);
        }

        /// <summary>
        /// Same read-only display as JBDJShow, but the items come from GetJBPrinter and the DB
        /// reason button is hidden as well.
        /// </summary>
        public void JBShow(JTableSetting setting, DataSet dataset)
        {
            viewModel.ReadOnly = true;
            viewModel.JSDRVisible = false;
            viewModel.YZSNSVisible = false;
            viewModel.OpenContrastVisible = false;
            viewModel.OpenToolTipVisible = false;
            viewModel.FinalAccountsVisible = false;
            viewModel.GJCFBtnVisible = false;
            viewModel.DBReasonBtnVisible = false;
            viewModel.DataState = JTableContext.Instance.DataState;
            var items = jtableCollection.GetJBPrinter(JTableContext.Instance.ReporterSetting, setting, JTableContext.Instance.DataState);
            InitView(items, setting);
            LoadData(dataset);
        }

        //加载或更新，用户在切换地区的时候进行使用
        public void Load(int year, JTableSetting setting)
        {
            // Without a data provider on the shared context nothing is loaded; a message is shown
            // and the year and setting stay unchanged.
            if (JTableContext.Instance.DataAchieve == null)
            {
                System.Windows.MessageBox.Show("数据获取接口没有对象实现");
                return;
            }
            // Year and Setting are stored on the shared context before CheckReporter, which reads
            // the setting from there.
            JTableContext.Instance.Year = year;
            JTableContext.Instance.Setting = setting;
            Reporters reporter = jtableCollection.CheckReporter(JTableContext.Instance.Setting);
            // When no reporter matches, nothing is loaded and the cell handlers are not
            // re-attached.
            if (reporter != Reporters.None)
            {
                Load(reporter, JTableContext.Instance.Setting);
                //重置单元格转移事件
                List<JTable> alltables = viewModel.GetAllTables();
                foreach (JTable table in alltables)
                {
                    table.CellEnterEvent -= Instance_OnCellSelectedHandler;
                    table.CellEnterEvent += Instance_OnCellSelectedHandler;
                }
            }
        }

        //包括本级、上下级的数据
        public void LoadData(DataSet dataset, bool IsDBData = false)
        {
            // Splits the DataSet into tables, then gives each table control the tables that
            // AchieveItems picks for its setting.
            List<DataTable> tables = viewModel.Spliter(dataset);
            UIElementCollection uiele = viewModel.JTables();
            for (int i = 0; i < uiele.Count; i++)
            {
                // Every element of the collection is cast to IJTableBase; an element that does not
                // implement it gives null, and the next line then throws.
                IJTableBase table = uiele[i] as IJTableBase;
                DataTable[] tableData = viewModel.AchieveItems(tables, table.Setting);
                table.ShowData(tableData);
            }
            //加载的时候自动选中第一个表
            viewModel.SelectedSettingItem = viewModel.Items[0];
            CheckRepeat(dataset);
            RenderJTableTree();
        }


        /// <summary>
        /// Highlights the cells listed in a validation tip and switches the view to the table that
        /// holds its first cell.
        /// </summary>
        public void Mark(ModelValidtip vaildtip)
        {
            if (vaildtip == null) return;
            UIElementCollection uiele = viewModel.JTables();
            // Cells may be separated by ASCII or full-width commas, and empty entries are dropped;
            // if no entries remain, the method returns before clearing any existing marks.
            string[] cells = vaildtip.CELLField.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
            if (cells == null || cells.Length == 0)
            {
                return;
            }
            // All marks are cleared before any are set, so highlights from an earlier tip never
            // remain.
            for (int i = 0; i < uiele.Count; i++)
            {
                (uiele[i] as IJTableBase).ClearMark();

            }
            for (int i = 0; i < uiele.Count; i++)
            {
                (uiele[i] as IJTableBase).Mark(vaildtip.ZXXCFXXLB, vaildtip.GJCF, (short)vaildtip.Reserved, cells);
            }
            // The table name is the part of the first cell before a dot or a full-width full stop,
            // e.g. "T1.A3,T1.B4" gives cells "T1.A3" and "T1.B4" and table name "T1".
            string[] cellParts = cells[0].Split(new char[] { '.', '。' }, StringSplitOptions.RemoveEmptyEntries);
            if (cellParts != null && cellParts.Length > 0)
            {
                string tablename = cellParts[0];
                for (int i = 0; i < uiele.Count; i++)
                {
                    if (uiele[i] is JTable)
                    {
                        JTable table = uiele[i] as JTable;
                        // A plain table is selected only if its Sign matches ignoring case and its
                        // layer and Reserved both match the tip; the first match ends the search.
                        if (string.Compare(table.Setting.Sign, tablename, true) == 0 && table.Setting.zxxcfxxlb == vaildtip.ZXXCFXXLB && table.Setting.Reserved == (short)vaildtip.Reserved)
                        {
                            viewModel.SelectedSettingItem = table.Setting;
                            break;
                        }
                    }
                    else if (uiele[i] is JTableSpliter)
                    {
                        JTableSpliter spliter = uiele[i] as JTableSpliter;
                        ObservableCollection<JTableSettingItem> settings = spliter.Settings;
                        //如果是拆分组的话，还要知道具体知道那个拆分组下的那个表所对应的那个地区
                        if (settings.Exists(item => string.Compare(item.Sign, tablename, true) == 0) && spliter.Setting.zxxcfxxlb == vaildtip.ZXXCFXXLB && spliter.Setting.Reserved == (short)vaildtip.Reserved)
                        {
                            viewModel.SelectedSettingItem = spliter.Setting;
                            spliter.Switch(tablename, vaildtip.ZXXCFXXLB, vaildtip.GJCF, (short)vaildtip.Reserved);
                            break;
                        }
                    }
                }
            }
        }
    }
}
