// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.Data): rows, columns, cell ranges and the
// indexers a worksheet offers for them. Row and Column are views on the sheet's state: one index or a span.
namespace GrapeCity.Windows.SpreadSheet.Data
{
    #region Rows

    /// <summary>One row, or a span of rows when taken from <c>Rows[from, to]</c>; setters apply to the whole span.</summary>
    public class Row
    {
        private readonly Worksheet sheet;
        private readonly int index;
        private readonly int count;

        internal Row(Worksheet sheet, int index, int count)
        {
            this.sheet = sheet;
            this.index = index;
            this.count = count;
        }

        public int Index
        {
            get { return index; }
        }

        public bool IsVisible
        {
            get { return sheet.IsRowVisible(index); }
            set
            {
                for (int i = index; i < index + count; i++)
                    sheet.SetRowVisible(i, value);
            }
        }

        /// <summary>Visible and of a height above zero.</summary>
        public bool ActualVisible
        {
            get { return sheet.IsRowVisible(index) && sheet.GetRowHeight(index) > 0; }
        }

        /// <summary>Height in device-independent pixels; 0 when hidden.</summary>
        public double ActualHeight
        {
            get { return sheet.IsRowVisible(index) ? sheet.GetRowHeight(index) : 0; }
        }
    }

    public class RowCollection
    {
        private readonly Worksheet sheet;

        internal RowCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public int Count
        {
            get { return sheet.RowCount; }
        }

        public Row this[int row]
        {
            get { return new Row(sheet, row, 1); }
        }

        /// <summary>The rows from <paramref name="from"/> to <paramref name="to"/>, both included.</summary>
        public Row this[int from, int to]
        {
            get { return new Row(sheet, from, to - from + 1); }
        }
    }

    #endregion

    #region Columns

    /// <summary>One column, or a span of columns when taken from <c>Columns[from, to]</c>; setters apply to the whole span.</summary>
    public class Column
    {
        private readonly Worksheet sheet;
        private readonly int index;
        private readonly int count;

        internal Column(Worksheet sheet, int index, int count)
        {
            this.sheet = sheet;
            this.index = index;
            this.count = count;
        }

        public int Index
        {
            get { return index; }
        }

        public bool IsVisible
        {
            get { return sheet.IsColumnVisible(index); }
            set
            {
                for (int i = index; i < index + count; i++)
                    sheet.SetColumnVisible(i, value);
            }
        }

        public bool CanUserResize
        {
            get { return sheet.CanUserResizeColumn(index); }
            set
            {
                for (int i = index; i < index + count; i++)
                    sheet.SetCanUserResizeColumn(i, value);
            }
        }

        /// <summary>Width in device-independent pixels; 0 when hidden.</summary>
        public double ActualWidth
        {
            get { return sheet.GetActualColumnWidth(index, SheetArea.Cells); }
        }
    }

    public class ColumnCollection
    {
        private readonly Worksheet sheet;

        internal ColumnCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        public Column this[int column]
        {
            get { return new Column(sheet, column, 1); }
        }

        /// <summary>The columns from <paramref name="from"/> to <paramref name="to"/>, both included.</summary>
        public Column this[int from, int to]
        {
            get { return new Column(sheet, from, to - from + 1); }
        }
    }

    #endregion

    #region Cells, ranges and headers

    public class CellCollection
    {
        private readonly Worksheet sheet;

        internal CellCollection(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>The cell at (row, column); null outside the sheet.</summary>
        public Cell this[int row, int column]
        {
            get { return sheet.GetCell(row, column, true); }
        }
    }

    /// <summary>A rectangle of cells.</summary>
    public class CellRange
    {
        internal CellRange(int row, int column, int rowCount, int columnCount)
        {
            Row = row;
            Column = column;
            RowCount = rowCount;
            ColumnCount = columnCount;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        public int RowCount { get; private set; }
        public int ColumnCount { get; private set; }
    }

    /// <summary>The row header (the stand-in draws no headers; the count is kept).</summary>
    public class RowHeader
    {
        public int ColumnCount { get; set; } = 1;
    }

    /// <summary>The column header (the stand-in draws no headers; the count is kept).</summary>
    public class ColumnHeader
    {
        public int RowCount { get; set; } = 1;
    }

    #endregion
}
