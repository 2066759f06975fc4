// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.Data): a worksheet with its cells, row and
// column layout, frozen panes, selection and active cell. Cell values and formulas are mirrored into an NPOI sheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using NPOI.SS.Formula;
using NPOI.SS.UserModel;
using NPOI.SS.Util;

namespace GrapeCity.Windows.SpreadSheet.Data
{
    /// <summary>
    /// Keeps the cells in a dictionary keyed by (row, column), and keeps row heights, column widths
    /// and hidden or fixed rows and columns in sparse maps and sets. Anything not in these maps
    /// takes the defaults. Reading from an NPOI sheet fills these maps and sets the row and column
    /// counts. Each cell's formula or value is copied into a separate NPOI sheet by Mirror.
    /// WriteLayout and StoreFormulaResults then add sizes, hidden rows and columns, panes, styles
    /// and computed formula results to that sheet. Positions past 65536 rows or 256 columns are not
    /// copied.
    /// </summary>
    public class Worksheet
    {
        private const double DefaultRowHeight = 20;
        private const double DefaultColumnWidth = 62;
        private const int XlsMaxRows = 65536;
        private const int XlsMaxColumns = 256;

        private readonly Workbook workbook;
        private readonly ISheet calcSheet;
        private readonly Dictionary<(int, int), Cell> cells = new Dictionary<(int, int), Cell>();
        private readonly Dictionary<int, double> rowHeights = new Dictionary<int, double>();
        private readonly Dictionary<int, double> columnWidths = new Dictionary<int, double>();
        private readonly HashSet<int> hiddenRows = new HashSet<int>();
        private readonly HashSet<int> hiddenColumns = new HashSet<int>();
        private readonly HashSet<int> fixedColumns = new HashSet<int>();
        private int rowCount;
        private int columnCount;

        /// <summary>An empty sheet.</summary>
        internal Worksheet(Workbook workbook, ISheet calcSheet, string name, int rowCount, int columnCount)
        {
            this.workbook = workbook;
            this.calcSheet = calcSheet;
            this.rowCount = rowCount;
            this.columnCount = columnCount;
            Name = name;
            Cells = new CellCollection(this);
            Rows = new RowCollection(this);
            Columns = new ColumnCollection(this);
            Selections.Add(new CellRange(0, 0, 1, 1));
        }

        /// <summary>A sheet read from an Excel sheet: used range, cells, sizes, hidden rows and columns, frozen panes.</summary>
        internal Worksheet(Workbook workbook, ISheet calcSheet, ISheet source)
            : this(workbook, calcSheet, source.SheetName, 0, 0)
        {
            for (int r = source.FirstRowNum; r <= source.LastRowNum; r++)
            {
                IRow sourceRow = source.GetRow(r);
                if (sourceRow == null)
                    continue;
                rowCount = r + 1;
                columnCount = Math.Max(columnCount, (int)sourceRow.LastCellNum);
                rowHeights[r] = sourceRow.HeightInPoints * 96 / 72;
                if (sourceRow.ZeroHeight)
                    hiddenRows.Add(r);
                foreach (ICell sourceCell in sourceRow.Cells)
                    cells[(r, sourceCell.ColumnIndex)] = ReadCell(sourceCell);
            }
            for (int c = 0; c < columnCount; c++)
            {
                columnWidths[c] = source.GetColumnWidthInPixels(c);
                if (source.IsColumnHidden(c))
                    hiddenColumns.Add(c);
            }
            PaneInformation pane = source.PaneInformation;
            if (pane != null && pane.IsFreezePane())
            {
                FrozenRowCount = pane.HorizontalSplitPosition;
                FrozenColumnCount = pane.VerticalSplitPosition;
            }
            Protect = source.Protect;
            if (!ReferenceEquals(source, calcSheet))
            {
                foreach (CellRangeAddress region in source.MergedRegions)
                    calcSheet.AddMergedRegion(region);
            }
        }

        #region Properties

        public string Name { get; set; }

        public int RowCount
        {
            get { return rowCount; }
        }

        public int ColumnCount
        {
            get { return columnCount; }
        }

        public CellCollection Cells { get; private set; }
        public RowCollection Rows { get; private set; }
        public ColumnCollection Columns { get; private set; }
        public RowHeader RowHeader { get; } = new RowHeader();
        public ColumnHeader ColumnHeader { get; } = new ColumnHeader();
        public NamedStyleCollection NamedStyles { get; } = new NamedStyleCollection();

        /// <summary>The selected ranges; setting the active cell selects that cell alone.</summary>
        public List<CellRange> Selections { get; } = new List<CellRange>();

        public int ActiveRowIndex { get; private set; }
        public int ActiveColumnIndex { get; private set; }

        public Cell ActiveCell
        {
            get { return GetCell(ActiveRowIndex, ActiveColumnIndex, true); }
        }

        /// <summary>The active cell's column; null when the sheet has no columns.</summary>
        public Column ActiveColumn
        {
            get { return ActiveColumnIndex < columnCount ? new Column(this, ActiveColumnIndex, 1) : null; }
        }

        public int FrozenRowCount { get; set; }
        public int FrozenColumnCount { get; set; }
        public bool ShowGridLine { get; set; } = true;

        /// <summary>While true, locked cells cannot be edited or pasted into.</summary>
        public bool Protect { get; set; }

        /// <summary>Kept for data binding, which the stand-in does not offer.</summary>
        public bool AutoGenerateColumns { get; set; }

        internal Workbook Workbook
        {
            get { return workbook; }
        }

        /// <summary>A cell property changed ("Value", "Formula", "Background", ...), unless events are suspended.</summary>
        public event EventHandler<CellChangedEventArgs> CellChanged;

        internal void RaiseCellChanged(Cell cell, string propertyName)
        {
            if (CellChanged != null && !workbook.EventsSuspended)
                CellChanged(this, new CellChangedEventArgs(propertyName, cell.RowIndex, cell.ColumnIndex));
        }

        #endregion

        #region Cells and values

        /// <summary>The cell at (row, column), made on first use when <paramref name="create"/>; null outside the sheet.</summary>
        internal Cell GetCell(int row, int column, bool create)
        {
            if (row < 0 || row >= rowCount || column < 0 || column >= columnCount)
                return null;
            Cell cell;
            if (!cells.TryGetValue((row, column), out cell) && create)
            {
                cell = new Cell(this, row, column);
                cells.Add((row, column), cell);
            }
            return cell;
        }

        /// <summary>Moves the active cell (and the selection) to (row, column); positions outside the sheet are ignored.</summary>
        public void SetActiveCell(int row, int column)
        {
            if (row < 0 || row >= rowCount || column < 0 || column >= columnCount)
                return;
            bool moved = row != ActiveRowIndex || column != ActiveColumnIndex;
            ActiveRowIndex = row;
            ActiveColumnIndex = column;
            Selections.Clear();
            Selections.Add(new CellRange(row, column, 1, 1));
            if (moved)
                workbook.OnActiveCellChanged(this);
        }

        /// <summary>The cell's value; null for an empty cell or a position outside the sheet.</summary>
        public object GetValue(int row, int column)
        {
            Cell cell = GetCell(row, column, false);
            return cell != null ? cell.Value : null;
        }

        public void SetValue(int row, int column, object value)
        {
            SetValue(row, column, SheetArea.Cells, value, true);
        }

        /// <summary>Sets a cell's value, raising CellChanged when <paramref name="raiseCellPropertyChanged"/>; outside the sheet nothing happens.</summary>
        public void SetValue(int row, int column, SheetArea area, object value, bool raiseCellPropertyChanged)
        {
            // The area argument is ignored: the value always goes into the cell area. Spread for
            // WPF writes into the row or column header cells when a header area is passed.
            Cell cell = GetCell(row, column, true);
            if (cell != null)
                cell.SetValue(value, raiseCellPropertyChanged);
        }

        /// <summary>Copies the values of a block of cells to another place (the blocks may overlap).</summary>
        public void CopyTo(int fromRow, int fromColumn, int toRow, int toColumn, int rowCount, int columnCount, CopyToOption option)
        {
            // The option argument is ignored. Only values are copied, through SetValue, so
            // formulas and styles stay behind. Spread for WPF copies whatever the CopyToOption
            // flags name. Reading the whole block before writing is what lets overlapping blocks
            // copy correctly.
            object[,] values = new object[rowCount, columnCount];
            for (int r = 0; r < rowCount; r++)
                for (int c = 0; c < columnCount; c++)
                    values[r, c] = GetValue(fromRow + r, fromColumn + c);
            for (int r = 0; r < rowCount; r++)
                for (int c = 0; c < columnCount; c++)
                    SetValue(toRow + r, toColumn + c, values[r, c]);
        }

        #endregion

        #region Rows and columns

        internal bool IsRowVisible(int row)
        {
            return !hiddenRows.Contains(row);
        }

        internal void SetRowVisible(int row, bool visible)
        {
            if (visible)
                hiddenRows.Remove(row);
            else
                hiddenRows.Add(row);
        }

        internal double GetRowHeight(int row)
        {
            double height;
            return rowHeights.TryGetValue(row, out height) ? height : DefaultRowHeight;
        }

        internal bool IsColumnVisible(int column)
        {
            return !hiddenColumns.Contains(column);
        }

        internal void SetColumnVisible(int column, bool visible)
        {
            if (visible)
                hiddenColumns.Remove(column);
            else
                hiddenColumns.Add(column);
        }

        internal bool CanUserResizeColumn(int column)
        {
            return !fixedColumns.Contains(column);
        }

        internal void SetCanUserResizeColumn(int column, bool canResize)
        {
            if (canResize)
                fixedColumns.Remove(column);
            else
                fixedColumns.Add(column);
        }

        /// <summary>Column width in device-independent pixels; 0 when the column is hidden.</summary>
        public double GetActualColumnWidth(int column, SheetArea area)
        {
            // The area argument is ignored, so a header area gets the cell column's width rather
            // than the header's own width.
            if (!IsColumnVisible(column))
                return 0;
            double width;
            return columnWidths.TryGetValue(column, out width) ? width : DefaultColumnWidth;
        }

        public void SetColumnWidth(int column, SheetArea area, double width)
        {
            // The area argument is ignored here too, and negative widths are clamped to 0.
            columnWidths[column] = Math.Max(0, width);
        }

        #endregion

        #region NPOI mirror

        /// <summary>The mirrored NPOI cell; null beyond the .xls limits, or when missing and not <paramref name="create"/>.</summary>
        internal ICell CalcCell(int row, int column, bool create)
        {
            if (row >= XlsMaxRows || column >= XlsMaxColumns)
                return null;
            IRow calcRow = calcSheet.GetRow(row);
            if (calcRow == null && create)
                calcRow = calcSheet.CreateRow(row);
            if (calcRow == null)
                return null;
            ICell calcCell = calcRow.GetCell(column);
            if (calcCell == null && create)
                calcCell = calcRow.CreateCell(column);
            return calcCell;
        }

        /// <summary>Copies a cell's formula (or value) into the NPOI sheet.</summary>
        internal void Mirror(Cell cell)
        {
            ICell calcCell = CalcCell(cell.RowIndex, cell.ColumnIndex, true);
            if (calcCell == null)
                return;
            bool formulaSet = false;
            if (!string.IsNullOrEmpty(cell.formula))
            {
                try
                {
                    calcCell.SetCellFormula(cell.formula);
                    formulaSet = true;
                }
                catch (FormulaParseException)
                {
                    // NPOI cannot read this formula: the cell keeps it, the .xls gets its last result
                }
            }
            if (!formulaSet)
            {
                if (calcCell.CellType == CellType.Formula)
                {
                    // a fresh cell in its place (NPOI's HSSF RemoveFormula leaves the row's records inconsistent)
                    ICellStyle style = calcCell.CellStyle;
                    IRow calcRow = calcCell.Row;
                    calcRow.RemoveCell(calcCell);
                    calcCell = calcRow.CreateCell(cell.ColumnIndex);
                    calcCell.CellStyle = style;
                }
                WritePlain(calcCell, cell.value);
            }
            workbook.CalculationChanged();
        }

        internal void MirrorAll()
        {
            foreach (Cell cell in cells.Values)
                Mirror(cell);
        }

        private static void WritePlain(ICell calcCell, object value)
        {
            if (value == null || value is DBNull)
                calcCell.SetBlank();
            else if (value is string)
                calcCell.SetCellValue((string)value);
            else if (value is bool)
                calcCell.SetCellValue((bool)value);
            else if (value is DateTime)
                calcCell.SetCellValue((DateTime)value);
            else if (Cell.IsNumber(value))
                calcCell.SetCellValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            else
                calcCell.SetCellValue(Convert.ToString(value, CultureInfo.CurrentCulture));
        }

        /// <summary>Writes sizes, hidden rows and columns, frozen panes and cell styles into the NPOI sheet.</summary>
        internal void WriteLayout(Dictionary<string, ICellStyle> styles)
        {
            for (int r = 0; r < Math.Min(rowCount, XlsMaxRows); r++)
            {
                double height;
                bool sized = rowHeights.TryGetValue(r, out height);
                bool hidden = hiddenRows.Contains(r);
                IRow calcRow = calcSheet.GetRow(r);
                if (calcRow == null && !sized && !hidden)
                    continue;
                calcRow = calcRow ?? calcSheet.CreateRow(r);
                calcRow.ZeroHeight = hidden;
                if (sized)
                    calcRow.HeightInPoints = (float)(height * 72 / 96);
            }
            for (int c = 0; c < Math.Min(columnCount, XlsMaxColumns); c++)
            {
                calcSheet.SetColumnHidden(c, hiddenColumns.Contains(c));
                double width;
                if (columnWidths.TryGetValue(c, out width))
                    calcSheet.SetColumnWidth(c, Math.Min(255 * 256, Math.Round(width / 7.0017 * 256)));
            }
            calcSheet.CreateFreezePane(FrozenColumnCount, FrozenRowCount);
            foreach (Cell cell in cells.Values)
            {
                ICell calcCell = CalcCell(cell.RowIndex, cell.ColumnIndex, true);
                if (calcCell != null)
                    calcCell.CellStyle = workbook.StyleFor(calcCell.CellStyle, cell, styles);
            }
        }

        /// <summary>Computes every formula cell so that the .xls holds current results.</summary>
        internal void StoreFormulaResults(IFormulaEvaluator evaluator)
        {
            foreach (Cell cell in cells.Values)
            {
                if (string.IsNullOrEmpty(cell.formula))
                    continue;
                ICell calcCell = CalcCell(cell.RowIndex, cell.ColumnIndex, false);
                if (calcCell == null || calcCell.CellType != CellType.Formula)
                    continue;
                try
                {
                    evaluator.EvaluateFormulaCell(calcCell);
                }
                catch (NotImplementedException)
                {
                    // a function NPOI does not implement: the cached result stays
                }
            }
        }

        #endregion

        #region Excel reading

        private Cell ReadCell(ICell source)
        {
            Cell cell = new Cell(this, source.RowIndex, source.ColumnIndex);
            CellType type = source.CellType;
            if (type == CellType.Formula)
            {
                cell.formula = source.CellFormula;
                type = source.CachedFormulaResultType;
            }
            switch (type)
            {
                case CellType.Numeric:
                    DateTime? date = DateUtil.IsCellDateFormatted(source) ? source.DateCellValue : null;
                    cell.value = date.HasValue ? (object)date.Value : source.NumericCellValue;
                    break;
                case CellType.String:
                    cell.value = source.StringCellValue;
                    break;
                case CellType.Boolean:
                    cell.value = source.BooleanCellValue;
                    break;
                case CellType.Error:
                    cell.value = FormulaError.ForInt(source.ErrorCellValue).String;
                    break;
            }
            ICellStyle style = source.CellStyle;
            if (style != null)
            {
                cell.locked = style.IsLocked;
                if (style.FillPattern == FillPattern.SolidForeground)
                    cell.background = ToBrush(style.FillForegroundColorColor);
            }
            return cell;
        }

        private static Brush ToBrush(IColor color)
        {
            byte[] rgb = color != null ? color.RGB : null;
            if (rgb == null || rgb.Length < 3)
                return null;
            SolidColorBrush brush = new SolidColorBrush(Color.FromRgb(rgb[0], rgb[1], rgb[2]));
            brush.Freeze();
            return brush;
        }

        #endregion
    }

    /// <summary>Which property of which cell changed.</summary>
    public class CellChangedEventArgs : EventArgs
    {
        internal CellChangedEventArgs(string propertyName, int row, int column)
        {
            PropertyName = propertyName;
            Row = row;
            Column = column;
        }

        public string PropertyName { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }

        /// <summary>Always the cell area: the stand-in has no header cells.</summary>
        public SheetArea SheetArea
        {
            get { return SheetArea.Cells; }
        }
    }
}
