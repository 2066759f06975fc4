// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.Data): the workbook behind a GcSpreadSheet.
// It holds the worksheets, the event and calculation switches, and an NPOI .xls workbook that mirrors every cell
// value and formula: NPOI evaluates the formulas and writes the .xls file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace GrapeCity.Windows.SpreadSheet.Data
{
    public class Workbook
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();
        private HSSFWorkbook calcBook;
        private IFormulaEvaluator evaluator;
        private int activeSheetIndex;
        private bool calcDirty;
        private int eventSuspendCount;
        private int calcSuspendCount;

        /// <summary>A workbook of one empty sheet ("Sheet1", 200 rows, 20 columns).</summary>
        internal Workbook()
        {
            calcBook = new HSSFWorkbook();
            evaluator = new HSSFFormulaEvaluator(calcBook);
            sheets.Add(new Worksheet(this, calcBook.CreateSheet("Sheet1"), "Sheet1", 200, 20));
        }

        public Worksheet ActiveSheet
        {
            get { return sheets[activeSheetIndex]; }
        }

        internal List<Worksheet> Sheets
        {
            get { return sheets; }
        }

        /// <summary>Raised when a sheet's active cell moves; the control turns it into EnterCell.</summary>
        internal event Action<Worksheet> ActiveCellChanged;

        internal void OnActiveCellChanged(Worksheet sheet)
        {
            if (ActiveCellChanged != null)
                ActiveCellChanged(sheet);
        }

        #region Event and calculation switches

        internal bool EventsSuspended
        {
            get { return eventSuspendCount > 0; }
        }

        internal void SuspendEvent()
        {
            eventSuspendCount++;
        }

        internal void ResumeEvent()
        {
            if (eventSuspendCount > 0)
                eventSuspendCount--;
        }

        /// <summary>When false, formula cells keep their last result.</summary>
        internal bool AutoRecalculation { get; set; } = true;

        internal void SuspendCalcService()
        {
            calcSuspendCount++;
        }

        internal void ResumeCalcService()
        {
            if (calcSuspendCount > 0)
                calcSuspendCount--;
        }

        private bool CalculationActive
        {
            get { return AutoRecalculation && calcSuspendCount == 0; }
        }

        #endregion

        #region Formulas

        /// <summary>A mirrored cell changed: cached formula results are stale.</summary>
        internal void CalculationChanged()
        {
            calcDirty = true;
        }

        /// <summary>The result of a formula cell, computed by NPOI and kept as the cell's last result.</summary>
        internal object Calculate(Worksheet sheet, Cell cell)
        {
            if (!CalculationActive)
                return cell.value;
            ICell npoiCell = sheet.CalcCell(cell.RowIndex, cell.ColumnIndex, false);
            if (npoiCell == null || npoiCell.CellType != CellType.Formula)
                return cell.value;   // NPOI could not parse the formula: the last result stays
            if (calcDirty)
            {
                evaluator.ClearAllCachedResultValues();
                calcDirty = false;
            }
            try
            {
                cell.value = FromCellValue(evaluator.Evaluate(npoiCell));
            }
            catch (NotImplementedException)
            {
                // a function NPOI does not implement: the last result stays
            }
            return cell.value;
        }

        private static object FromCellValue(CellValue result)
        {
            if (result == null)
                return null;
            switch (result.CellType)
            {
                case CellType.Numeric:
                    return result.NumberValue;
                case CellType.String:
                    return result.StringValue;
                case CellType.Boolean:
                    return result.BooleanValue;
                case CellType.Error:
                    return FormulaError.ForInt(result.ErrorValue).String;
                default:
                    return null;
            }
        }

        #endregion

        #region Load and save

        /// <summary>Replaces the sheets with those of an Excel workbook (.xls or .xlsx content).</summary>
        internal void Load(Stream stream)
        {
            IWorkbook source = WorkbookFactory.Create(stream);
            HSSFWorkbook hssf = source as HSSFWorkbook;
            calcBook = hssf ?? new HSSFWorkbook();
            evaluator = new HSSFFormulaEvaluator(calcBook);
            calcDirty = true;
            sheets.Clear();
            for (int i = 0; i < source.NumberOfSheets; i++)
            {
                ISheet sourceSheet = source.GetSheetAt(i);
                ISheet calcSheet = hssf != null ? sourceSheet : calcBook.CreateSheet(UniqueSheetName(sourceSheet.SheetName, i, calcBook));
                sheets.Add(new Worksheet(this, calcSheet, sourceSheet));
            }
            if (hssf == null)
            {
                // .xlsx: the .xls mirror gets every cell once all sheets exist (formulas may refer to later sheets)
                foreach (Worksheet sheet in sheets)
                    sheet.MirrorAll();
            }
            if (sheets.Count == 0)
                sheets.Add(new Worksheet(this, calcBook.CreateSheet("Sheet1"), "Sheet1", 200, 20));
            activeSheetIndex = Math.Max(0, Math.Min(source.ActiveSheetIndex, sheets.Count - 1));
        }

        /// <summary>Writes every sheet as a BIFF8 .xls workbook; the stream stays open.</summary>
        internal void Save(Stream stream)
        {
            // sheet names may have changed; step every changed one aside first so that no two names collide
            string[] names = new string[sheets.Count];
            for (int i = 0; i < sheets.Count; i++)
            {
                names[i] = UniqueSheetName(sheets[i].Name, i, null, names);
                if (calcBook.GetSheetName(i) != names[i])
                    calcBook.SetSheetName(i, "~" + i);
            }
            for (int i = 0; i < sheets.Count; i++)
            {
                if (calcBook.GetSheetName(i) != names[i])
                    calcBook.SetSheetName(i, names[i]);
            }
            Dictionary<string, ICellStyle> styles = new Dictionary<string, ICellStyle>();
            foreach (Worksheet sheet in sheets)
                sheet.WriteLayout(styles);
            if (CalculationActive)
            {
                if (calcDirty)
                {
                    evaluator.ClearAllCachedResultValues();
                    calcDirty = false;
                }
                foreach (Worksheet sheet in sheets)
                    sheet.StoreFormulaResults(evaluator);
            }
            calcBook.ForceFormulaRecalculation = true;
            calcBook.Write(stream, true);
        }

        /// <summary>
        /// The .xls style for a cell: its current style, changed where the cell's lock, background or number
        /// format differ from it. New styles are shared through <paramref name="styles"/>.
        /// </summary>
        internal ICellStyle StyleFor(ICellStyle current, Cell cell, Dictionary<string, ICellStyle> styles)
        {
            Brush background = cell.ActualBackground;
            SolidColorBrush solid = background as SolidColorBrush;
            bool keepFill = background != null && solid == null;   // a brush a .xls fill cannot hold
            short fill = solid != null
                ? calcBook.GetCustomPalette().FindSimilarColor(solid.Color.R, solid.Color.G, solid.Color.B).Indexed
                : (short)-1;
            string format = cell.Formatter != null ? cell.Formatter.FormatString : null;

            bool currentSolid = current.FillPattern == FillPattern.SolidForeground;
            bool fillSame = keepFill || (fill < 0 ? !currentSolid : currentSolid && current.FillForegroundColor == fill);
            bool formatSame = string.IsNullOrEmpty(format) || current.GetDataFormatString() == format;
            if (current.IsLocked == cell.Locked && fillSame && formatSame)
                return current;

            string key = current.Index + "|" + cell.Locked + "|" + (keepFill ? "keep" : fill.ToString()) + "|" + format;
            ICellStyle style;
            if (!styles.TryGetValue(key, out style))
            {
                style = calcBook.CreateCellStyle();
                style.CloneStyleFrom(current);
                style.IsLocked = cell.Locked;
                if (!keepFill && fill < 0)
                {
                    style.FillPattern = FillPattern.NoFill;
                }
                else if (!keepFill)
                {
                    style.FillForegroundColor = fill;
                    style.FillPattern = FillPattern.SolidForeground;
                }
                if (!string.IsNullOrEmpty(format))
                    style.DataFormat = calcBook.CreateDataFormat().GetFormat(format);
                styles.Add(key, style);
            }
            return style;
        }

        /// <summary>A legal .xls sheet name, unique within <paramref name="book"/> or among <paramref name="taken"/>.</summary>
        private static string UniqueSheetName(string name, int index, IWorkbook book, string[] taken = null)
        {
            string baseName = WorkbookUtil.CreateSafeSheetName(string.IsNullOrWhiteSpace(name) ? "Sheet" + (index + 1) : name);
            string candidate = baseName;
            for (int n = 2; IsTaken(candidate, book, taken); n++)
            {
                string suffix = "(" + n + ")";
                candidate = baseName.Substring(0, Math.Min(baseName.Length, 31 - suffix.Length)) + suffix;
            }
            return candidate;
        }

        private static bool IsTaken(string name, IWorkbook book, string[] taken)
        {
            if (book != null && book.GetSheetIndex(name) >= 0)
                return true;
            return taken != null && Array.Exists(taken, t => string.Equals(t, name, StringComparison.OrdinalIgnoreCase));
        }

        #endregion
    }
}
