/*
 * Turns an import-expression token such as sheetZ01_12,3 or sheetZ01_"12",3 into a sheet code,
 * row, column and a relative/absolute flag. It then reads that cell's value from a map of GemBox
 * worksheets keyed by sheet code.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GemBox.Spreadsheet;

namespace Beldevo.Year_2020_Rep.JTableLib.jsdr
{
    /// <summary>
    /// 决算表达式中的单元格: sheet{表代码}_{行},{列} 或 sheet{表代码}_"{行}",{列}
    /// </summary>
    public class JS_Cell
    {
        /// <summary>
        /// The q group captures an optional double quote, and \k&lt;q&gt; demands the same text
        /// after the row, so a quote must be closed. For example, sheetZ01_"12",3 gives code Z01,
        /// row 12, column 3 and q set to a quote, while sheetZ01_"12,3 does not match.
        /// </summary>
        private static Regex cellRegex = new Regex(@"^sheet(?<code>\w+)_(?<q>""?)(?<row>\d+)\k<q>,(?<col>\d+)$");

        public JS_Cell(string token)
        {
            Match match = cellRegex.Match(token);
            if (!match.Success)
                throw new ArgumentException("决算导入单元格不合法: " + token);
            _SheetName = match.Groups["code"].Value;
            // Both numbers match \d+, so they are never negative, but a digit run too long for an
            // int makes int.Parse throw OverflowException.
            _Row = int.Parse(match.Groups["row"].Value);
            _Column = int.Parse(match.Groups["col"].Value);
            _Type = match.Groups["q"].Value.Length > 0 ? JS_CellType.Relative : JS_CellType.Absolute;
        }

        private string _SheetName;
        /// <summary>
        /// 决算表代码, 如 Z01
        /// </summary>
        public string SheetName
        {
            get { return _SheetName; }
        }

        private int _Row;
        public int Row
        {
            get { return _Row; }
        }

        private int _Column;
        public int Column
        {
            get { return _Column; }
        }

        private JS_CellType _Type;
        /// <summary>
        /// 行号带引号为相对行 (按决算表行数调整), 否则为绝对行
        /// </summary>
        public JS_CellType Type
        {
            get { return _Type; }
        }

        /// <summary>
        /// 取决算表中该单元格的值, 没有该表时返回 null
        /// </summary>
        public object GetValue(Dictionary<string, ExcelWorksheet> sheets)
        {
            ExcelWorksheet sheet;
            if (!sheets.TryGetValue(_SheetName, out sheet))
                return null;
            // Relative rows are translated through JSDRLine.Instance.GetLineNumber. Absolute rows
            // go straight to the GemBox row indexer, which counts from zero.
            int row = _Type == JS_CellType.Relative ? JSDRLine.Instance.GetLineNumber(_SheetName, _Row) : _Row;
            return sheet.Rows[row].Cells[_Column].Value;
        }

        public override string ToString()
        {
            // Shows the row as parsed, not the translated one used by GetValue.
            return string.Format("{0}[{1},{2}]", _SheetName, _Row, _Column);
        }
    }
}
