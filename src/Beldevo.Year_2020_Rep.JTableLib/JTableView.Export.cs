/*
 * Turns the tables shown by this view into a list of separate GemBox workbooks for export, and
 * also holds the view's tooltip text wrapping and its teardown. Both export methods walk
 * viewModel.JTables() in order, treating each element as either a JTable or a JTableSpliter whose
 * inner tables are exported one by one. Each table's AchieveExcel streams are loaded, every row is
 * unhidden, and one list entry is produced per usable sheet, keyed by the table's Setting.Sign
 * made unique with trailing underscores. ExportExcelEach adds an optional cover workbook and
 * filters JTables by DWDM and XXLBDM, while ExportExcelEachJB exports everything. Dispose detaches
 * the handlers registered on JTableContext.Instance, the view model and the child tables, then
 * disposes the children and clears both outer containers.
 */
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.JTableLib.Common;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using GemBox.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Beldevo.Year_2020_Rep.Unity;
namespace Beldevo.Year_2020_Rep.JTableLib
{
    /// <summary>
    /// Interaction logic for JTableView.xaml
    /// </summary>
    public partial class JTableView
    {
        private string TooltipStrAddWrap(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            string tstr = string.Empty;
            char[] arrychar = str.ToCharArray();
            for (int i = 0; i < arrychar.Length; i++)
            {
                // Index 0 is excluded so that a break is never inserted after the very first
                // character.
                if (i != 0 && i % 20 == 0)
                {
                    tstr += arrychar[i] + "\r\n";
                }
                else
                {
                    tstr += arrychar[i];
                }
            }
            return tstr;
        }

        /// <summary>
        /// 隐藏提示框
        /// </summary>
        public void HideCellToolTip()
        {
            CellToolTip.IsOpen = false;
        }

        /// <summary>
        /// 卸载资源
        /// </summary>
        public void Dispose()
        {
            // Each child is unhooked from the view's handlers before its own Dispose runs, so no
            // event raised during or after teardown reaches this view. The slot is then set to
            // null rather than removed, so the list keeps its count while its entries are
            // released.
            for (int i = 0; i < jtableBaseList.Count; i++)
            {
                IJTableBase ijtableBase = jtableBaseList[i];
                // Only splitters raise the setting-changed and delete events, so only they are
                // unsubscribed from those two handlers.
                if (ijtableBase is JTableSpliter)
                {
                    JTableSpliter spliter = ijtableBase as JTableSpliter;
                    spliter.OnJTableSettingItemChangedHandler -= viewModel_OnJTableSettingItemChangedHandler;
                    spliter.OnGCJFDeleteHandler -= jtableSpliter_OnGCJFDeleteHandler;
                }
                ijtableBase.JTableCellValueChangedHandler -= ChildrenJTableCellValueChangedHandler;
                // Cell-enter events are subscribed only on plain JTables, so the unsubscribe is
                // limited to that type.
                if (ijtableBase is JTable)
                {
                    JTable jtable = ijtableBase as JTable;
                    jtable.CellEnterEvent -= Instance_OnCellSelectedHandler;
                }
                ijtableBase.Dispose();
                jtableBaseList[i] = null;
            }
            // Both the view model's container and the view's own container are emptied and then
            // set to null, which drops the references to the child table controls.
            viewModel.jTableOuter.Children.Clear();
            viewModel.jTableOuter = null;
            jTableOuter.Children.Clear();
            jTableOuter = null;

            if (tree2.ItemsSource != null)
            {
                tree2.ItemsSource = null;
            }

            // JTableContext.Instance outlives this view, so its handlers must be removed here or
            // the context would keep this view reachable and keep calling into it.
            JTableContext.Instance.OnReporterInfoWillChangeHandler -= Instance_OnReporterInfoWillChangeHandler;
            JTableContext.Instance.OnCellSelectedHandler -= Instance_OnCellSelectedHandler;
            this.viewModel.OnJTableSettingItemChangedHandler -= viewModel_OnJTableSettingItemChangedHandler;
            viewModel.PropertyChanged -= viewModel_PropertyChanged;
            this.KeyDown -= JTableView_KeyDown;
            this.Loaded -= JTableView_Loaded;
            this.Unloaded -= JTableView_Unloaded;
        }


        /// <summary>
        /// 导出Excel对象
        /// </summary>
        /// <returns></returns>
        public List<GenericKV<string, ExcelFile, string>> ExportExcelEach()
        {
            // Each entry holds the unique export name, the workbook, and the table's original
            // Sign, which stays unchanged even when the name gets underscores.
            List<GenericKV<string, ExcelFile, string>> result = new List<GenericKV<string, ExcelFile, string>>();
            // The license is set before any ExcelFile is created or loaded below.
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");


            // The cover workbook is added only when a setting item is selected and its DWOption is
            // 0, and it goes in first so it leads the list.
            if (viewModel.SelectedSettingItem != null && viewModel.SelectedSettingItem.DWOption == 0)
            {
                ExcelFile efXueXiao = this.GetExcelXueXiaoFengMian();
                result.Add(new GenericKV<string, ExcelFile, string>("coverjxx", efXueXiao, "coverjxx"));
            }
            // When no item is selected, DWDM and XXLBDM come from the context's shared setting
            // instead.
            JTableSetting dwSetting = viewModel.SelectedSettingItem ?? JTableContext.Instance.Setting;
            string dwdm = dwSetting.DWDM;
            short xxlbdm = dwSetting.XXLBDM;
            UIElementCollection jtables = viewModel.JTables();
            for (int index = 0; index < jtables.Count; index++)
            {
                IJTableBase jtableBase = jtables[index] as IJTableBase;
                if (jtableBase is JTable)
                {
                    string reg = "";
                    // The pattern is chosen per table although it depends only on xxlbdm; the 941
                    // pattern omits j1_5 and j2_4.
                    if (xxlbdm == 941)
                    {
                        reg = "(j1_2)|(j1_3)|(j2_2)|(j2_3)";
                    }
                    else
                    {
                        reg = "(j1_2)|(j1_3)|(j1_5)|(j2_2)|(j2_3)|(j2_4)";
                    }
                    // The filter applies only when DWDM ends with "X"; then a JTable is skipped
                    // unless its Sign matches. The pattern is unanchored, so a Sign such as
                    // "j1_25" also matches through "j1_2". Tables inside splitters never pass
                    // through this filter.
                    if (dwdm != null && dwdm.EndsWith("X") && !Regex.IsMatch(jtableBase.Setting.Sign, reg)) continue;
                    JTable jtable = jtableBase as JTable;
                    Stream[] streams = jtable.AchieveExcel();


                    foreach (Stream stream in streams)
                    {
                        // Each stream returned by AchieveExcel is read as an XLS workbook, and one
                        // stream can yield several result entries.
                        ExcelFile ef = ExcelFile.Load(stream, LoadOptions.XlsDefault);

                        // A workbook with several sheets ignores sheet 0 and exports each later
                        // sheet on its own; a workbook with a single sheet is exported whole.
                        if (ef.Worksheets.Count > 1)
                        {
                            for (int sheetIndex = 1; sheetIndex < ef.Worksheets.Count; sheetIndex++)
                            {
                                string name;
                                ExcelWorksheet worksheet = ef.Worksheets[sheetIndex];

                                // Rows hidden in the generated sheet are made visible so the
                                // exported copy shows every row.
                                for (int rIndex = 0; rIndex < worksheet.Rows.Count; rIndex++)
                                {
                                    worksheet.Rows[rIndex].Hidden = false;
                                }
                                // Each sheet is copied into a fresh workbook named after the
                                // table's Sign, so every entry holds exactly one sheet.
                                ExcelFile target = new ExcelFile();
                                target.Worksheets.AddCopy(jtableBase.Setting.Sign, worksheet);
                                name = jtableBase.Setting.Sign;

                                // Names are made unique by appending underscores until no earlier
                                // entry uses them: a third sheet of table "j1_2" becomes "j1_2__"
                                // after "j1_2" and "j1_2_" are taken.
                                while (result.Exists(item1 => item1.name == name))
                                {
                                    name = name + '_';
                                }
                                result.Add(new GenericKV<string, ExcelFile, string>(name, target, jtableBase.Setting.Sign));
                            }

                        }
                        else
                        {
                            string name;
                            // In the single-sheet case only the active worksheet is unhidden, and
                            // the loaded workbook itself is stored without copying.
                            for (int rIndex = 0; rIndex < ef.Worksheets.ActiveWorksheet.Rows.Count; rIndex++)
                            {
                                ef.Worksheets.ActiveWorksheet.Rows[rIndex].Hidden = false;
                            }
                            name = jtableBase.Setting.Sign;

                            while (result.Exists(item1 => item1.name == name))
                            {
                                name = name + '_';
                            }
                            result.Add(new GenericKV<string, ExcelFile, string>(name, ef, jtableBase.Setting.Sign));
                        }


                    }
                }
                else
                {
                    // Any element that is not a JTable is handled as a splitter, and each of its
                    // inner tables goes through the same per-stream export as above.
                    JTableSpliter jtableSpliter = jtableBase as JTableSpliter;
                    UIElementCollection splitTables = jtableSpliter.AchieveJTables();
                    // Inner tables are exported in the order AchieveJTables returns them, and
                    // their names share the same uniqueness check with all earlier entries.
                    foreach (var item in splitTables)
                    {
                        var singlejtableBase = item as IJTableBase;
                        var streams = singlejtableBase.AchieveExcel();
                        foreach (Stream stream in streams)
                        {
                            ExcelFile ef = ExcelFile.Load(stream, LoadOptions.XlsDefault);
                            if (ef.Worksheets.Count > 1)
                            {
                                for (int sheetIndex = 1; sheetIndex < ef.Worksheets.Count; sheetIndex++)
                                {
                                    string name;
                                    ExcelWorksheet worksheet = ef.Worksheets[sheetIndex];

                                    for (int rIndex = 0; rIndex < worksheet.Rows.Count; rIndex++)
                                    {
                                        worksheet.Rows[rIndex].Hidden = false;
                                    }
                                    ExcelFile target = new ExcelFile();
                                    target.Worksheets.AddCopy(singlejtableBase.Setting.Sign, worksheet);

                                    name = singlejtableBase.Setting.Sign;

                                    while (result.Exists(item1 => item1.name == name))
                                    {
                                        name = name + '_';
                                    }
                                    result.Add(new GenericKV<string, ExcelFile, string>(name, target, singlejtableBase.Setting.Sign));
                                }

                            }
                            else
                            {
                                string name;
                                for (int rIndex = 0; rIndex < ef.Worksheets.ActiveWorksheet.Rows.Count; rIndex++)
                                {
                                    ef.Worksheets.ActiveWorksheet.Rows[rIndex].Hidden = false;
                                }
                                name = singlejtableBase.Setting.Sign;

                                while (result.Exists(item1 => item1.name == name))
                                {
                                    name = name + '_';
                                }
                                result.Add(new GenericKV<string, ExcelFile, string>(name, ef, singlejtableBase.Setting.Sign));
                            }
                        }
                    }


                }
            }
            return result;
        }

        private ExcelFile GetExcelXueXiaoFengMian()
        {
            // Builds the cover path under the application base directory as
            // Reports/{CurrentYear}/{HorizontalPaperType}/coverjxx.xlsx, so a cover file must
            // exist for each year and paper type in use.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, string.Format("Reports/{0}/{1}/coverjxx.xlsx", UserContext.Instance.CurrentYear, UserContext.Instance.HorizontalPaperType));
            // The cover is read as XLSX, unlike the table streams, which are read as XLS.
            return ExcelFile.Load(path, LoadOptions.XlsxDefault);
        }


        /// <summary>
        /// 导出为excel模糊界面
        /// </summary>
        /// <returns></returns>
        public List<GenericKV<string, ExcelFile, string>> ExportExcelEachJB()
        {
            // Produces the same kind of list as ExportExcelEach, but without the cover workbook
            // and without the DWDM and XXLBDM filtering, so every JTable and every splitter's
            // inner tables are exported.
            List<GenericKV<string, ExcelFile, string>> result = new List<GenericKV<string, ExcelFile, string>>();
            // As in ExportExcelEach, the license is set before the first workbook is loaded.
            SpreadsheetInfo.SetLicense("YOUR-GEMBOX-LICENSE-KEY");

            UIElementCollection jtables = viewModel.JTables();
            for (int index = 0; index < jtables.Count; index++)
            {
                IJTableBase jtableBase = jtables[index] as IJTableBase;
                if (jtableBase is JTable)
                {
                    JTable jtable = jtableBase as JTable;
                    Stream[] streams = jtable.AchieveExcel();


                    foreach (Stream stream in streams)
                    {
                        ExcelFile ef = ExcelFile.Load(stream, LoadOptions.XlsDefault);

                        // The same sheet rule applies: sheet 0 is skipped when there are several
                        // sheets, and the whole workbook is used when there is only one.
                        if (ef.Worksheets.Count > 1)
                        {
                            for (int sheetIndex = 1; sheetIndex < ef.Worksheets.Count; sheetIndex++)
                            {
                                string name;
                                ExcelWorksheet worksheet = ef.Worksheets[sheetIndex];

                                for (int rIndex = 0; rIndex < worksheet.Rows.Count; rIndex++)
                                {
                                    worksheet.Rows[rIndex].Hidden = false;
                                }
                                ExcelFile target = new ExcelFile();
                                target.Worksheets.AddCopy(jtableBase.Setting.Sign, worksheet);
                                name = jtableBase.Setting.Sign;

                                // Underscores are appended until the name is unused, which keeps
                                // names unique across JTables and splitter tables.
                                while (result.Exists(item1 => item1.name == name))
                                {
                                    name = name + '_';
                                }
                                result.Add(new GenericKV<string, ExcelFile, string>(name, target, jtableBase.Setting.Sign));
                            }
                        }
                        else
                        {
                            string name;
                            for (int rIndex = 0; rIndex < ef.Worksheets.ActiveWorksheet.Rows.Count; rIndex++)
                            {
                                ef.Worksheets.ActiveWorksheet.Rows[rIndex].Hidden = false;
                            }
                            name = jtableBase.Setting.Sign;
                            while (result.Exists(item1 => item1.name == name))
                            {
                                name = name + '_';
                            }
                            result.Add(new GenericKV<string, ExcelFile, string>(name, ef, jtableBase.Setting.Sign));
                        }
                    }
                }
                else
                {
                    // Non-JTable elements are treated as splitters, and their inner tables are
                    // exported in the same way as top-level JTables.
                    JTableSpliter jtableSpliter = jtableBase as JTableSpliter;
                    UIElementCollection splitTables = jtableSpliter.AchieveJTables();
                    foreach (var item in splitTables)
                    {
                        var singlejtableBase = item as IJTableBase;
                        var streams = singlejtableBase.AchieveExcel();
                        foreach (Stream stream in streams)
                        {
                            ExcelFile ef = ExcelFile.Load(stream, LoadOptions.XlsDefault);
                            if (ef.Worksheets.Count > 1)
                            {
                                for (int sheetIndex = 1; sheetIndex < ef.Worksheets.Count; sheetIndex++)
                                {
                                    string name;
                                    ExcelWorksheet worksheet = ef.Worksheets[sheetIndex];

                                    for (int rIndex = 0; rIndex < worksheet.Rows.Count; rIndex++)
                                    {
                                        worksheet.Rows[rIndex].Hidden = false;
                                    }
                                    ExcelFile target = new ExcelFile();
                                    target.Worksheets.AddCopy(singlejtableBase.Setting.Sign, worksheet);

                                    name = singlejtableBase.Setting.Sign;

                                    while (result.Exists(item1 => item1.name == name))
                                    {
                                        name = name + '_';
                                    }
                                    result.Add(new GenericKV<string, ExcelFile, string>(name, target, singlejtableBase.Setting.Sign));

                                }
                            }
                            else
                            {
                                string name;
                                for (int rIndex = 0; rIndex < ef.Worksheets.ActiveWorksheet.Rows.Count; rIndex++)
                                {
                                    ef.Worksheets.ActiveWorksheet.Rows[rIndex].Hidden = false;
                                }
                                name = singlejtableBase.Setting.Sign;

                                // Duplicate checks cover the whole result list, so an inner table
                                // with the same Sign as an earlier top-level table also gets a
                                // suffixed name.
                                while (result.Exists(item1 => item1.name == name))
                                {
                                    name = name + '_';
                                }
                                result.Add(new GenericKV<string, ExcelFile, string>(name, ef, singlejtableBase.Setting.Sign));
                            }
                        }
                    }


                }
            }
            return result;
        }
    }
}
