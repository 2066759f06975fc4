/*
 * Carries out the toolbar commands of the report table view and the actions behind them.
 * CommandStringArgExecute switches on a command string. Saving checks the data for all-zero
 * funding, zeroes restricted tables for special unit kinds, then saves. The split-mode switch
 * rewrites the shared data state, moves cell values between split rows, saves, and deletes
 * validation tips and split-table data. Other commands clear data, move through the table list, or
 * raise events for the host. CreateJTables builds one child table control per setting item,
 * DeleteGJCFGroup removes a source group from the splitter tables, and ExportExcel merges every
 * table's sheets into one workbook. Nearly every path reads or writes JTableContext.Instance, so a
 * unit must already be loaded.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibCollection;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Unity;
using RulesEngine;
using Beldevo.Year_2020_Rep.Configuration;
using System.Windows.Markup;
using GrapeCity.Windows.SpreadSheet.Data;

namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// User Reporter Table
    /// </summary>
    public partial class JTableView : UserControl
    {
        /// <summary>
        /// 后台是否操作
        /// </summary>
        public bool ButtonAction { get; set; }

        /// <summary>
        /// A string that matches no case passes through the switch and does nothing, but it still
        /// turns the prior-year comparison off first.
        /// </summary>
        public void CommandStringArgExecute(string arg)
        {
            //如果开启上年数据对比并且当前操作不为校验。
            if (IsOpenContrast && arg != "validSave" && arg != "validinfo")
            {
                // Only validSave and validinfo leave the comparison on; every other command,
                // including navigation and export, switches it off.
                IsOpenContrast = false;
            }

            switch (arg)
            {
                // editgjcf and gjcf differ only in which handler receives the selected setting
                // item; both do nothing without a subscriber or without a selection.
                case "editgjcf":
                    if (this.OnEditingGJCFHandler != null && this.viewModel.SelectedSettingItem != null)
                    {
                        JTableLib.Common.GJCFEventArgs args = new GJCFEventArgs();
                        args.Setting = this.viewModel.SelectedSettingItem;
                        this.OnEditingGJCFHandler(this, args);
                    }
                    break;
                case "gjcf":
                    if (this.OnCreatingGJCFHandler != null && this.viewModel.SelectedSettingItem != null)
                    {
                        JTableLib.Common.GJCFEventArgs args = new GJCFEventArgs();
                        args.Setting = this.viewModel.SelectedSettingItem;
                        this.OnCreatingGJCFHandler(this, args);
                    }
                    break;
                case "saveTemp":
                    {
                        // A true result from ValidateAllZero blocks the temporary save with the
                        // zero-funding message; unlike validSave, no contact or prior-year checks
                        // apply here.
                        if (!ValidateAllZero())
                        {
                            ClearSchoolJDataEndsWithX();
                            //清空91或者92上传的机关事业数据
                            ClearSchoolJDataXXLB91Or92Or941();
                            // The completion message appears only when OnlySave returns true.
                            if (OnlySave())
                                MessageBox.Show("临时保存完成", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("教育经费填报不能为0。若无教育经费，请填写空数据说明;\r\n如需要删除该校已录过的数据，应使用【清空数据】操作。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    break;
                case "validSave":
                    {
                        // A true result here returns with no message from this method, before the
                        // zero check, contact check or any clearing.
                        if (ValidateAllFENZero())
                        {//页面总数据和分类校验失败不允许保存
                            return;
                        }
                        if (!ValidateAllZero())
                        {
                            // All three contact fields FZR, TEL and TBR must be non-blank after
                            // trimming; if any is blank, the contact editor opens in the popup and
                            // nothing is saved.
                            if (string.IsNullOrEmpty(JTableContext.Instance.DataState.FZR.Trim()) || string.IsNullOrEmpty(JTableContext.Instance.DataState.TEL.Trim()) || string.IsNullOrEmpty(JTableContext.Instance.DataState.TBR.Trim()))
                            {
                                MessageBox.Show("联系人不能为空，请填写联系人信息", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                                this.ReporterFloating = new Common.JTableReporterFloating(null);
                                //用于操作数据录入人后恢复到之前的是否提示保存状态用
                                backTooltipState = this.TooltipChecked;
                                // Prompt-on-save is switched off and its checkbox locked while the
                                // contact popup is open; ReporterFloating_hidWid is wired to the
                                // popup's hide event.
                                this.TooltipChecked = false;
                                tooltipChecked.IsEnabled = false;
                                this.ReporterFloating.hidWid += new Common.HidWindow(ReporterFloating_hidWid);
                                this.popup.Child = this.ReporterFloating;
                                this.popup.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                // A missing compared setting, or one without LastDataBase, aborts
                                // before any table is cleared or saved.
                                if (JTableDataComparer.GetModelComparedSetting() == null || JTableDataComparer.GetModelComparedSetting().LastDataBase == null)
                                {//上年数据比对为某单位，得到所选单位
                                    MessageBox.Show("请选择上年账套！", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                                    return;
                                }
                                // isNowSave is true only while the clearing steps and Save(true)
                                // run on this validated path, and is reset after Save returns.
                                isNowSave = true;
                                ClearSchoolJDataEndsWithX();
                                //清空91或者92上传的机关事业数据
                                ClearSchoolJDataXXLB91Or92Or941();

                                Save(true);
                                isNowSave = false;
                            }
                        }
                        else
                        {
                            MessageBox.Show("教育经费填报不能为0。若无教育经费，请填写空数据说明;\r\n如需要删除该校已录过的数据，应使用【清空数据】操作。", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        break;
                    }
                // Unlike validSave, this path skips the total/classification check, the contact
                // check, the prior-year check and the special-unit clears, and it calls
                // Save(false).
                case "validSaveWithoutSplit":
                    if (!ValidateAllZero())
                    {
                        Save(false);
                    }
                    else
                    {
                        MessageBox.Show("教育经费填报不能为0。若无教育经费，请填写空数据说明", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case "split":
                    Split();
                    break;
                case "exportExcel":
                    {
                        ExportExcel();
                        break;
                    }
                case "validinfo":
                    if (!ValidateAllZero())
                    {
                        // Marks from any earlier validation are cleared on every table before
                        // VaildInfoShow, so the display starts from unmarked tables.
                        var lst = viewModel.JTables();
                        for (int i = 0; i < lst.Count; i++)
                        {
                            (lst[i] as IJTableBase).ClearMark();
                        }
                        VaildInfoShow();
                    }
                    else
                    {
                        MessageBox.Show("教育经费填报不能为0。若无教育经费，请填写空数据说明", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                case "switchError":
                    ShowNextMark();
                    break;
                // This acts only in ZXX or XX split mode; in any other mode the command does
                // nothing.
                case "switchsplitmodel":
                    //中小学拆分模式转换
                    if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.ZXX
                        || JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)
                    {
                        // Each j2_2 table is checked for a non-zero j_bnsr_ftjczbkyssr value. The
                        // first non-zero one asks for confirmation: Yes continues the switch, and
                        // No returns with nothing changed.
                        var tables = this.viewModel.JTableFindAll((itor) => { return itor.Setting.Sign == "j2_2"; });
                        foreach (System.Windows.UIElement element in tables)
                        {
                            IJTableBase tb = element as IJTableBase;
                            if (Convert.ToDouble(tb.GetValue("j2_2", "j_bnsr_ftjczbkyssr")) != 0)
                            {//填报了初中生毕业人数
                                if (MessageBox.Show("将进行中小学拆分模式转换，切换后非同级数据将被删除，是否继续", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                {//已录入初中数据后不管录入小学还是初中改为小学模式和小学填写模式的删除数据用户上级处理
                                    // This break leaves only the foreach, not the switch, so the
                                    // mode change goes ahead.
                                    break;
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }
                        // The dataset is taken before the mode changes. The same object is edited
                        // in place below and then passed to Save.
                        DataSet dataset = viewModel.AchieveDataSet();
                        // XX becomes ZXX, and only that direction can move data; ZXX becomes XX
                        // with no rewrite. Both directions clear ZXXCFExtend.
                        if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)
                        {
                            JTableContext.Instance.DataState.ZXXCFMode = (sbyte)ZXXCFMODEEnum.ZXX;
                            JTableContext.Instance.DataState.ZXXCFExtend = string.Empty;
                            var table = dataset.Tables["j2_1"];
                            if (table != null)
                            {
                                bool isdelete = false;
                                List<ModelJTableMapping> mappings = JTableContext.Instance.GetAllMapping();
                                var mapping = mappings.Find((itor) => { return itor.Sign == "j2_1"; });
                                if (mapping != null)
                                {
                                    DataRow row1 = null;
                                    // Finds the first j2_1 row whose zxxcfxxlb equals its own
                                    // xxlbdm; later matches are ignored.
                                    for (int i = 0; i < table.Rows.Count; i++)
                                    {
                                        if (table.Rows[i].Get<Int32>("zxxcfxxlb") == table.Rows[i].Get<Int32>("xxlbdm"))
                                        {
                                            row1 = table.Rows[i];
                                            break;
                                        }
                                    }
                                    if (row1 != null)
                                    {
                                        // The two cells are the j2_1 mapping items at OrgPosition
                                        // (8,1) and (20,1). If either item or the row is missing,
                                        // isdelete stays false and no values move.
                                        var cyItem = mapping.Items.Find((itor) => { return itor.OrgPosition != null && itor.OrgPosition[0] == 8 && itor.OrgPosition[1] == 1; });
                                        var zh = mapping.Items.Find((itor) => { return itor.OrgPosition != null && itor.OrgPosition[0] == 20 && itor.OrgPosition[1] == 1; });
                                        if (cyItem != null && zh != null)
                                        {
                                            double cy_value = row1.Get<double>(cyItem.DataColumnName);
                                            double zh_value = row1.Get<double>(zh.DataColumnName);
                                            // Only a sum of zero or less triggers the move. For
                                            // example, 0 and 0 give 0, so values are moved, while
                                            // 5 and 0 give 5 and every row stays as it is.
                                            if (cy_value + zh_value <= 0)
                                            {
                                                isdelete = true;
                                            }
                                        }
                                    }
                                }
                                if (isdelete)
                                {
                                    int xxlbdm = JTableContext.Instance.Setting.XXLBDM;
                                    // xxlbdm identifies the unit's own split row, and xxlbdmcf,
                                    // taken from the second entry for this XXLBDM, identifies the
                                    // other split row.
                                    int xxlbdmcf = JTableZXXCFHelper.xxlbdmcf[(int)JTableContext.Instance.Setting.XXLBDM][1]; //初中代码
                                    for (int i = 0; i < dataset.Tables.Count; i++)//循环清除数据
                                    {
                                        string table_name = dataset.Tables[i].TableName;
                                        var tableMapping = mappings.Find((itor) => { return itor.Sign == table_name; });
                                        if (tableMapping != null)
                                        {
                                            DataRow row1 = null;
                                            DataRow row2 = null;
                                            List<DataRow> rows = new List<DataRow>();
                                            // Rows are sorted by zxxcfxxlb into row1, row2 and the
                                            // rest. If two rows share a code, the later one wins.
                                            for (int j = 0; j < dataset.Tables[i].Rows.Count; j++)
                                            {
                                                if (dataset.Tables[i].Rows[j].Get<Int32>("zxxcfxxlb") == xxlbdm) //小学数据
                                                {
                                                    row1 = dataset.Tables[i].Rows[j];
                                                }
                                                else if (dataset.Tables[i].Rows[j].Get<Int32>("zxxcfxxlb") == xxlbdmcf)//初中数据
                                                {
                                                    row2 = dataset.Tables[i].Rows[j];
                                                }
                                                else //非整学校数据
                                                {
                                                    rows.Add(dataset.Tables[i].Rows[j]);
                                                }
                                            }
                                            // A table is rewritten only when it has both split
                                            // rows and at least one other row; for example, a
                                            // table holding just the two split rows is left
                                            // unchanged.
                                            if (row1 != null && row2 != null && rows.Count > 0)
                                            {
                                                //将非中小学数据录入到初中中去
                                                for (int j = 0; j < tableMapping.Items.Count; j++)
                                                {
                                                    if (tableMapping.Items[j].IsDataCell)
                                                    {//只处理数字录入区域
                                                        // For each data cell, row1's value is read as long
                                                        // and overwrites row2's, and the same column is set
                                                        // to 0L in every remaining row; non-data cells are
                                                        // not touched.
                                                        row2.Set(tableMapping.Items[j].DataColumnName, row1.Get<long>(tableMapping.Items[j].DataColumnName));
                                                        for (int k = 0; k < rows.Count; k++)
                                                        {
                                                            rows[k].Set(tableMapping.Items[j].DataColumnName, 0L);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        else
                        {
                            JTableContext.Instance.DataState.ZXXCFMode = (sbyte)ZXXCFMODEEnum.XX;
                            JTableContext.Instance.DataState.ZXXCFExtend = string.Empty;
                        }
                        // In both directions the state goes back to Mid and DataValid to 0, so the
                        // unit has to be validated again.
                        JTableContext.Instance.DataState.State = (sbyte)FileState.Mid;
                        JTableContext.Instance.DataState.DataValid = 0;
                        // If the save fails, the break skips the validation-tip and split-table
                        // deletions and the switched event, which leaves the mode changed only in
                        // memory.
                        if (!Save(dataset)) break;
                        JTableContext.Instance.DataAchieve.DeleteValidtip(JTableContext.Instance.Setting.DWDM);//转制后必须重新校验
                        // The data of every table flagged IsGJCF is deleted for this unit, and
                        // afterwards OnZXXCFModeSwitchedHandler receives the current setting.
                        var tbnames = JTableContext.Instance.ReporterSetting.Tables.FindAll(itor => itor.IsGJCF).Select(itor => itor.DataTableName).ToArray<string>(); ;
                        JTableContext.Instance.DataAchieve.DeleteDatatables(tbnames, JTableContext.Instance.Setting.DWDM);//清除个机财分数据
                        if (this.OnZXXCFModeSwitchedHandler != null)
                        {
                            this.OnZXXCFModeSwitchedHandler(this, JTableContext.Instance.Setting);
                        }
                    }
                    break;
                case "clear":
                    // Two confirmations are needed; declining either one leaves the data
                    // untouched.
                    if (MessageBox.Show("将清除该单位的基表数据，是否清除?", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        if (MessageBox.Show("是否继续清除该单位的基表数据?", "警告", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            break;
                        }
                        // Distinct keeps each data table name once, even when several setting
                        // items point to the same table.
                        string[] tables = (from iterator in JTableContext.Instance.ReporterSetting.Tables
                                           select iterator.DataTableName).Distinct().ToArray();
                        // The delete call gets every report table name with this unit's DWDM, and
                        // OnDataClearHandler is raised only after it returns.
                        JTableContext.Instance.DataAchieve.DeleteDataStateVaildTipWithJTable(tables, JTableContext.Instance.Setting.DWDM);
                        if (this.OnDataClearHandler != null)
                        {
                            this.OnDataClearHandler(this, JTableContext.Instance.Setting);
                        }
                    }
                    break;
                case "clearsingle":
                    if (MessageBox.Show("将清除该单位的当前基表填写数据，是否清除?", "警告", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        // Only the selected table is affected: its validation tips for this unit
                        // and sign are deleted, its writeable cells are cleared, and then the
                        // whole view is saved through OnlySave.
                        var curtable = this.viewModel.SelectedJTable;
                        if (curtable != null)
                        {
                            JTableContext.Instance.DataAchieve.DeleteValidtip(JTableContext.Instance.Setting.DWDM, curtable.Setting.Sign);//清除当前表的校验
                            curtable.ClearWriteableCells();
                            if (OnlySave())
                                MessageBox.Show("单表已清除", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("没有找到要清除的单表", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                    break;
                // The four menu commands move SelectedSettingItem within Items and do nothing when
                // Items is null or empty.
                case "menufrist":
                    if (this.viewModel.Items == null || this.viewModel.Items.Count <= 0) { break; }
                    this.viewModel.SelectedSettingItem = this.viewModel.Items[0];
                    break;
                case "menupre":
                    if (this.viewModel.Items == null || this.viewModel.Items.Count <= 0) { break; }
                    int curindex = this.viewModel.Items.IndexOf(this.viewModel.SelectedSettingItem);
                    // IndexOf gives -1 when nothing is selected, so menupre also stays put in that
                    // case, just as it does on the first item.
                    if (curindex <= 0) { break; }
                    this.viewModel.SelectedSettingItem = this.viewModel.Items[curindex - 1];
                    break;
                case "menunext":
                    if (this.viewModel.Items == null || this.viewModel.Items.Count <= 0) { break; }
                    int curindex2 = this.viewModel.Items.IndexOf(this.viewModel.SelectedSettingItem);
                    // With nothing selected, IndexOf gives -1. For Count 3, -1 >= 2 is false, so
                    // menunext selects Items[0].
                    if (curindex2 >= (this.viewModel.Items.Count - 1)) { break; }
                    this.viewModel.SelectedSettingItem = this.viewModel.Items[curindex2 + 1];
                    break;
                case "menulast":
                    if (this.viewModel.Items == null || this.viewModel.Items.Count <= 0) { break; }
                    this.viewModel.SelectedSettingItem = this.viewModel.Items[this.viewModel.Items.Count - 1];
                    break;
                case "print":
                    if (this.OnPrintHandler != null)
                    {
                        // The title has the same shape as the export file name: year Y, codes A
                        // and B, and name N give "Y年_A_B_N". ExportExcelEach is evaluated only
                        // when a handler is attached.
                        this.OnPrintHandler(this, string.Format("{3}年_{0}_{1}_{2}", JTableContext.Instance.Setting.DQDM, JTableContext.Instance.Setting.DWDM, JTableContext.Instance.Setting.DWMC, UserContext.Instance.CurrentYear), ExportExcelEach());
                    }
                    break;
                case "printPreview":
                    if (this.OnPrintPreviewHandler != null)
                    {
                        this.OnPrintPreviewHandler(this, string.Format("{3}年_{0}_{1}_{2}", JTableContext.Instance.Setting.DQDM, JTableContext.Instance.Setting.DWDM, JTableContext.Instance.Setting.DWMC, UserContext.Instance.CurrentYear), ExportExcelEach());
                    }
                    break;
                case "comparesetting":
                    if (this.OnDataCompareSettingHandler != null)
                    {
                        // ButtonAction is set to true only here, right before the handler runs,
                        // and nothing in this method resets it.
                        this.ButtonAction = true;
                        this.OnDataCompareSettingHandler(this, JTableContext.Instance.Setting);
                    }
                    break;
                case "jsdr":
                    jsdr();
                    break;
                case "yzsns":
                    initLastData();
                    break;
                case "dbreason":
                    if (this.OnDataDbReasonHandler != null)
                    {
                        this.OnDataDbReasonHandler(this, JTableContext.Instance.Setting);
                    }
                    break;
                case "lookupmergedschool":
                    if (this.OnLookupMergedSchoolHandler != null)
                    {
                        this.OnLookupMergedSchoolHandler(this, JTableContext.Instance.Setting);
                    }
                    break;
            }
        }

        /// <summary>
        /// 机关事业数据返回形态其他时清空
        /// </summary>
        private void ClearSchoolJDataEndsWithX()
        {
            // Acts only when the unit code DWDM ends with X. For XXLBDM 941, every table except
            // j1_2, j1_3, j2_2 and j2_3 is zeroed; other categories also keep j1_5 and j2_4.
            if (JTableContext.Instance.Setting.DWDM.EndsWith("X"))
            {
                var tables = viewModel.JTables();
                for (int i = 0; i < tables.Count; i++)
                {
                    // The cast expects every element from JTables to implement IJTableBase,
                    // because Setting is read right after it.
                    IJTableBase ijt = tables[i] as IJTableBase;
                    //941机关单位上传兼职心理教育人员数据清空前面所有数据
                    if (JTableContext.Instance.Setting.XXLBDM == 941)
                    {
                        if (ijt.Setting.Sign != "j1_2" && ijt.Setting.Sign != "j1_3" && ijt.Setting.Sign != "j2_2"
                        && ijt.Setting.Sign != "j2_3")
                        {
                            ijt.ClearCellsTo0();
                        }
                    }
                    else
                    {
                        if (ijt.Setting.Sign != "j1_2" && ijt.Setting.Sign != "j1_3" && ijt.Setting.Sign != "j1_5"
                        && ijt.Setting.Sign != "j2_2" && ijt.Setting.Sign != "j2_3" && ijt.Setting.Sign != "j2_4")
                        {//机关事业数据表1(1/2/5)表和表2(1/3)可以录数值，其他－－－其他：用'--'表示
                            ijt.ClearCellsTo0();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 清空91或者92上传的机关事业数据
        /// </summary>
        private void ClearSchoolJDataXXLB91Or92Or941()
        {
            // Only categories 91, 92 and 941 are affected, and in those only tables signed j2_7
            // are zeroed. Both save paths call this after ClearSchoolJDataEndsWithX.
            Int16 xxlb = JTableContext.Instance.Setting.XXLBDM;
            if (xxlb != 91 && xxlb != 92 && xxlb != 941) { return; }
            var tables = viewModel.JTables();
            for (int i = 0; i < tables.Count; i++)
            {
                IJTableBase ijt = tables[i] as IJTableBase;
                if (ijt.Setting.Sign == "j2_7")
                {
                    ijt.ClearCellsTo0();
                }
            }
        }

        #region 事件

        /// <summary>
        /// JTable设置项改变事件，需要重设
        /// </summary>
        /// <param name="items">设置项集合</param>
        private void CreateJTables(System.Collections.ObjectModel.ObservableCollection<JTableLibUnity.Model.JTableSettingItem> items)
        {
            // _IsGx is only ever set to true here, when the first item's table name starts with
            // j1; it is never reset, so an earlier true survives later calls.
            if (items.Count > 0 && items[0].DataTableName.StartsWith("j1"))
            {
                _IsGx = true;
            }
            JTableSettingItem it;
            // curjgs carries the JGS of the latest j1_1 or j2_1 item forward into Reserved2 of
            // each plain JTable. For example, j1_1 (JGS 12), j1_2 and j1_3 all get 12, while items
            // before any such item get 0.
            int curjgs = 0;
            for (int i = 0; i < items.Count; i++)
            {
                it = items[i];
                if (it.Sign == "j1_1" || it.Sign == "j2_1") 
                { 
                    //记录基数据行数，设置A25行单位数汇总公式使用
                    curjgs = it.JGS;
                }
                JTableLib.Common.IJTableBase jtable = null;
                if (it.IsGJCFParent)
                {
                    // Parent items get a JTableSpliter whose setting-change and delete events are
                    // routed to this view; the handlers are attached before Init, and splitters
                    // get no Reserved2.
                    JTableSpliter js = new JTableSpliter();
                    js.OnJTableSettingItemChangedHandler += new EventHandler<JTableSettingItemArgs>(this.viewModel_OnJTableSettingItemChangedHandler);
                    js.OnGCJFDeleteHandler += new EventHandler<GJCFDeleteEventArgs>(jtableSpliter_OnGCJFDeleteHandler);
                    jtable = js;
                    jtable.Init(it);
                }
                else
                {
                    jtable = new JTable();
                    it.Reserved2 = curjgs;
                    jtable.Init(it);
                }
                // Every child, splitter or plain table, reports cell changes to this view, is
                // tracked in jtableBaseList and is added hidden to the view model in item order.
                jtable.JTableCellValueChangedHandler += new EventHandler<JTableCellValueChanged>(this.ChildrenJTableCellValueChangedHandler);
                this.jtableBaseList.Add(jtable);
                Control child = jtable as Control;
                child.Visibility = Visibility.Hidden;
                viewModel.AddChild(child);
            }
        }


        /// <summary>
        /// 删除具体的个机财分组
        /// </summary>
        /// <param name="zxxcfxxlb">中小学拆分形态</param>
        /// <param name="sourceDQDM">来源行政区划代码</param>
        /// <param name="sourceLSGXDM">来源隶属关系代码</param>
        private void DeleteGJCFGroup(short zxxcfxxlb, string sourceDQDM, short sourceLSGXDM)
        {
            // In NOT or XX mode, the group matching sourceDQDM and sourceLSGXDM is removed from
            // every splitter, whatever zxxcfxxlb was passed.
            var jts = viewModel.JTables();
            //删除在中小学拆分表中的数据
            if (JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.NOT || JTableContext.Instance.DataState.ZXXCFMode == (sbyte)ZXXCFMODEEnum.XX)
            {
                //如果中小学非整拆分行并且当前界面非拆分小学行时删除所有中小学拆分表数据
                for (int i = 0; i < jts.Count; i++)
                {
                    if (jts[i] is JTableLib.Common.JTableSpliter)
                    {
                        var spliter = jts[i] as JTableLib.Common.JTableSpliter;
                        spliter.DelelteGJCF(sourceDQDM, sourceLSGXDM);
                    }
                }
            }
            else
            {
                // In other modes, hasGJCF becomes true if a splitter for another split column,
                // other than zxxcfxxlb and other than the unit's own default column, still holds
                // this group.
                bool hasGJCF = false;
                //判断当前选择个机财分的基表是否还存在数据
                for (int i = 0; i < jts.Count; i++)
                {
                    if (jts[i] is JTableLib.Common.JTableSpliter)
                    {
                        var spliter = jts[i] as JTableLib.Common.JTableSpliter;
                        if (spliter.Setting.zxxcfxxlb != zxxcfxxlb && spliter.Setting.XXLBDM != spliter.Setting.zxxcfxxlb)
                        {//当前字为小学，拆分列不是自己，是其他的拆分列时，则确认是否包含列的数据，只删除对应拆分列的数据}
                            hasGJCF = spliter.Settings.Exists((itor) => { return itor.SourceDQDM == sourceDQDM && itor.SourceLSGXDM == sourceLSGXDM; });
                            if (hasGJCF) { break; }
                        }
                    }
                }
                // Splitters for the given zxxcfxxlb always lose the group. The unit's default
                // splitter loses it only when hasGJCF is false, so a group still used by another
                // column stays in the default one.
                for (int i = 0; i < jts.Count; i++)
                {
                    //首先删除对应的拆分类型
                    if (jts[i] is JTableLib.Common.JTableSpliter)
                    {
                        var spliter = jts[i] as JTableLib.Common.JTableSpliter;
                        if (spliter.Setting.zxxcfxxlb == zxxcfxxlb)
                        {
                            spliter.DelelteGJCF(sourceDQDM, sourceLSGXDM);
                        }
                        //清除默认的当前表所属学校对应的数据列，提高删除的准确性     个机财分第一行拆分是默认的
                        if (!hasGJCF && spliter.Setting.XXLBDM == spliter.Setting.zxxcfxxlb)
                        {
                            spliter.DelelteGJCF(sourceDQDM, sourceLSGXDM);
                        }
                    }
                }
            }
            // RenderJTableTree runs after the deletions in both modes.
            RenderJTableTree();
        }

        /// <summary>
        /// 导出EXCEL文件
        /// </summary>
        public void ExportExcel()
        {
            // If the save dialog is cancelled, nothing is built or written.
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Excel File (.xls)| *.xls";
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.AddExtension = true;
            saveFileDialog.FileName = string.Format("{3}年_{0}_{1}_{2}", JTableContext.Instance.Setting.DQDM, JTableContext.Instance.Setting.DWDM, JTableContext.Instance.Setting.DWMC, UserContext.Instance.CurrentYear);
            if (saveFileDialog.ShowDialog() == true)
            {
                try
                {
                    GemBox.Spreadsheet.SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

                    // The new workbook collects, in table order, the first worksheet of every
                    // stream each table returns from AchieveExcel.
                    GemBox.Spreadsheet.ExcelFile wb = new GemBox.Spreadsheet.ExcelFile();

                    var items = this.viewModel.JTables();
                    for (int i = 0; i < items.Count; i++)
                    {
                        foreach (System.IO.Stream excelStream in (items[i] as JTableLib.Common.IJTableBase).AchieveExcel())
                        {
                            var template = GemBox.Spreadsheet.ExcelFile.Load(excelStream, GemBox.Spreadsheet.LoadOptions.XlsDefault);
                            // Leading and trailing underscores are trimmed from each copied sheet
                            // name, and the copy is unprotected.
                            wb.Worksheets.AddCopy(template.Worksheets[0].Name.Trim(new char[] { '_' }), template.Worksheets[0]);
                            wb.Worksheets[wb.Worksheets.Count - 1].Protected = false;
                        }
                    }

                    //反保护
                    for (int i = 0; i < wb.Worksheets.Count; i++)
                    {
                        // Every row of every sheet is unhidden before saving.
                        for (int j = 0; j < wb.Worksheets[i].Rows.Count; j++)
                        {
                            wb.Worksheets[i].Rows[j].Hidden = false;
                        }
                    }
                    wb.Save(saveFileDialog.FileName, GemBox.Spreadsheet.SaveOptions.XlsDefault);
                    MessageBox.Show("导出完成!");
                }
                catch (Exception err)
                {
                    // Any failure while loading, copying or saving is logged with its exception,
                    // and the user is pointed to the log.
                    log.Error("基表导出EXCEL出现错误", err);
                    MessageBox.Show("基表导出EXCEL出现错误，请查看日志");
                }

            }

        }

        #endregion
    }
}
