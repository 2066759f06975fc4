/*
 * Tracks, for each worksheet, how many rows a settings file expects and how many a workbook
 * actually has before a marker row. It is reached through a lazily created shared Instance.
 * parseSettingFile builds a map from sheet name to JSDRLineModel, and the private
 * InitialDataFromJs overload fills ActualLineNum and DifferLineNum in that map. The public
 * InitialDataFromJs is empty, and GetLineNumber returns configLineNumber unchanged, so neither one
 * uses the map.
 */
using System;







using GemBox.Spreadsheet;

using Beldevo.Year_2020_Rep.JTableLibUnity.Model;

using System.Collections.Generic;

using Beldevo.Year_2020_Rep.JTableLibUnity;

using System.Linq;



namespace Beldevo.Year_2020_Rep.JTableLib.jsdr

{
    public class JSDRLine

    {

        private static JSDRLine _jSDRLine = null;

        /// <summary>
        /// Created on first access and reused afterwards. The constructor is public, so separate
        /// instances can still be made.
        /// </summary>
        public static JSDRLine Instance

        {

            get

            {

                if (_jSDRLine == null)

                {

                    _jSDRLine = new JSDRLine();

                }

                return _jSDRLine;

            }

        }

        public bool IsGX { get; set; }

        public bool IsNetworkVersion { get; set; }



        private log4net.ILog Log = log4net.LogManager.GetLogger("JSDRLine");



        public JSDRLine()

        {

        }



        public void InitialDataFromJs(ExcelFile jsExcel)

        {

        }



        /// <summary>
        /// Returns configLineNumber as it is, and sheetName is not used.
        /// </summary>
        public int GetLineNumber(string sheetName, int configLineNumber)

        {

            return configLineNumber;

        }



        private void parseSettingFile(string settingFilePath, out Dictionary<string, JSDRLineModel> sl)

        {

            // After the header row, rows with an empty first cell are skipped. Column 0 gives the
            // sheet name key and column 1 the configured line count.
            sl = new Dictionary<string, JSDRLineModel>();

            ExcelFile jsExcel = ExcelFile.Load(settingFilePath);

            // 第一行为表头，跳过

            foreach (ExcelRow excelRow in jsExcel.Worksheets[0].Rows.Skip(1))

            {

                if (excelRow.Cells[0].Value == null)

                {

                    continue;

                }



                try

                {

                    JSDRLineModel lineModel = new JSDRLineModel();

                    lineModel.SheetName = excelRow.Cells[0].Value.ToString();

                    lineModel.ConfigLineNum = Convert.ToInt32(excelRow.Cells[1].Value);



                    // A repeated sheet name makes Dictionary.Add throw, and a non-numeric count
                    // makes Convert.ToInt32 throw. Either failure is logged with the row index and
                    // rethrown.
                    sl.Add(lineModel.SheetName, lineModel);

                }

                catch (Exception)

                {

                    Log.DebugFormat("第{0}行：{1}", excelRow.Index, excelRow.Cells[jsdrMappingRule.ColJsSrc].Value);

                    throw;

                }

            }

        }



        /// <summary>

        /// 从决算导向导出的表格中获取数据行数信息

        /// </summary>

        /// <param name="jsExcel"></param>

        /// <param name="sl"></param>

        private void InitialDataFromJs(ExcelFile jsExcel, Dictionary<string, JSDRLineModel> sl)

        {

            foreach (KeyValuePair<string, JSDRLineModel> item in sl)

            {

                // Counters are reset first, so a sheet missing from the workbook ends with 0
                // actual lines and a difference of 0.
                item.Value.ActualLineNum = 0;

                item.Value.DifferLineNum = 0;

            }

            foreach (ExcelWorksheet worksheet in jsExcel.Worksheets)

            {

                string sheetName = worksheet.Name;

                // Only the part before the first space is matched, so "Z01 balance" maps to the
                // key Z01. If two worksheets share that prefix, the later one overwrites the
                // counts.
                int posSpace = sheetName.IndexOf(' ');

                string sheetName_Sub;

                if (posSpace != -1)

                {

                    sheetName_Sub = sheetName.Substring(0, posSpace);

                }

                else

                {

                    sheetName_Sub = sheetName;

                }



                if (sl.Keys.Contains(sheetName_Sub))

                {

                    int i = 0;

                    foreach (ExcelRow excelRow in worksheet.Rows)

                    {

                        // Counts rows up to the first one whose first cell contains 編制单位. If no
                        // row does, i ends up as the worksheet's row count.
                        object o = excelRow.Cells[0].Value;

                        if (o != null && o.ToString().Contains("编制单位"))

                        {

                            break;

                        }

                        else

                        {

                            i++;

                        }

                    }

                    sl[sheetName_Sub].ActualLineNum = i;

                    // Example: a ConfigLineNum of 30 with the marker in the 28th row gives
                    // ActualLineNum 27 and DifferLineNum 3. A negative value means more rows than
                    // configured.
                    sl[sheetName_Sub].DifferLineNum = sl[sheetName_Sub].ConfigLineNum - sl[sheetName_Sub].ActualLineNum;

                }

            }

        }



    }



}
