/*
 * Loads a workbook with GemBox.Spreadsheet and copies one worksheet into a DataTable made of
 * string columns only. The first row supplies trimmed column names and every later row becomes one
 * record. A missing file gives null rather than an exception.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using GemBox.Spreadsheet;

namespace Beldevo.Year_2020_Rep.Unity
{
    /// <summary>
    /// Excel 配置文件读取
    /// </summary>
    public static class GemBoxExcelHelper
    {
        /// <summary>
        /// 读取第一个工作表, 首行为列名, 其余每行一条记录; 文件不存在返回 null
        /// </summary>
        public static DataTable ExportToDatatable(string path)
        {
            return ExportToDatatable(path, 0);
        }

        /// <summary>
        /// 读取指定序号的工作表, 首行为列名, 其余每行一条记录 (空单元格为 ""); 文件不存在返回 null
        /// </summary>
        public static DataTable ExportToDatatable(string path, int sheetIndex)
        {
            // Returns null instead of throwing, so callers must check for null.
            if (!File.Exists(path))
            {
                return null;
            }

            ExcelWorksheet sheet = ExcelFile.Load(path).Worksheets[sheetIndex];
            DataTable dt = new DataTable(sheet.Name);
            // The column count is read once and used for both the header row and the data rows.
            int columnCount = sheet.Columns.Count;
            for (int c = 0; c < columnCount; c++)
            {
                // Header text is trimmed. Two headers with the same trimmed text make Columns.Add
                // throw DuplicateNameException, and an empty header gets a default name such as
                // "Column1".
                string name = CellText(sheet.Rows[0].Cells[c].Value).Trim();
                dt.Columns.Add(name, typeof(string));
            }

            // Data starts at row 1 because row 0 holds the headers.
            for (int r = 1; r < sheet.Rows.Count; r++)
            {
                DataRow dr = dt.NewRow();
                for (int c = 0; c < columnCount; c++)
                {
                    dr[c] = CellText(sheet.Rows[r].Cells[c].Value);
                }
                dt.Rows.Add(dr);
            }

            return dt;
        }

        private static string CellText(object value)
        {
            // Invariant culture makes numbers such as 1.5 come out as "1.5" whatever the machine's
            // locale.
            return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
