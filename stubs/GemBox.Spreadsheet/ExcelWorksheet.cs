// Stand-in for GemBox.Spreadsheet (commercial, not served by any registry): the members this code base
// calls, handing every call on to NPOI (HSSF for .xls, XSSF for .xlsx).
using System;
using System.Collections;
using System.Collections.Generic;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    /// <summary>The sheets of a workbook, in file order.</summary>
    public class ExcelWorksheetCollection : IEnumerable<ExcelWorksheet>
    {
        private readonly ExcelFile file;
        private readonly List<ExcelWorksheet> sheets = new List<ExcelWorksheet>();

        internal ExcelWorksheetCollection(ExcelFile file)
        {
            this.file = file;
            for (int i = 0; i < file.Book.NumberOfSheets; i++)
                sheets.Add(new ExcelWorksheet(file.Book.GetSheetAt(i)));
        }

        public int Count => sheets.Count;

        public ExcelWorksheet this[int index] => sheets[index];

        /// <summary>The workbook's active sheet, or the first one; null when there is none.</summary>
        public ExcelWorksheet ActiveWorksheet
        {
            get
            {
                if (sheets.Count == 0)
                    return null;
                int active = file.Book.ActiveSheetIndex;
                return active >= 0 && active < sheets.Count ? sheets[active] : sheets[0];
            }
        }

        /// <summary>Appends a copy of a sheet of a workbook of the same kind; an empty workbook takes the source's kind (values, styles, row heights, hidden rows and columns, merged cells).</summary>
        public ExcelWorksheet AddCopy(string newName, ExcelWorksheet source)
        {
            file.UseKindOf(source.Sheet.Workbook);
            ISheet target = file.Book.CreateSheet(newName);
            SheetCopier.Copy(source.Sheet, target);
            var copy = new ExcelWorksheet(target);
            sheets.Add(copy);
            return copy;
        }

        public IEnumerator<ExcelWorksheet> GetEnumerator() => sheets.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One sheet.</summary>
    public class ExcelWorksheet
    {
        private int columnCount = -1;   // cached; -1 = to be counted again

        internal ExcelWorksheet(ISheet sheet)
        {
            Sheet = sheet;
            Rows = new ExcelRowCollection(this);
            Columns = new ExcelColumnCollection(this);
        }

        internal ISheet Sheet { get; }

        public string Name => Sheet.SheetName;

        public ExcelRowCollection Rows { get; }

        public ExcelColumnCollection Columns { get; }

        /// <summary>Sheet protection without a password; false removes any protection.</summary>
        public bool Protected
        {
            get => Sheet.Protect;
            set => Sheet.ProtectSheet(value ? string.Empty : null);
        }

        /// <summary>Number of columns in use: the highest used column index + 1 over all rows.</summary>
        internal int ColumnCount
        {
            get
            {
                if (columnCount < 0)
                {
                    int count = 0;
                    for (int r = Sheet.FirstRowNum; r <= Sheet.LastRowNum; r++)
                    {
                        IRow row = Sheet.GetRow(r);
                        if (row != null)
                            count = Math.Max(count, (int)row.LastCellNum);
                    }
                    columnCount = count;
                }
                return columnCount;
            }
        }

        /// <summary>Called whenever a cell is written.</summary>
        internal void CellsChanged()
        {
            columnCount = -1;
        }
    }

    /// <summary>The columns of a sheet; only the count is offered.</summary>
    public class ExcelColumnCollection
    {
        private readonly ExcelWorksheet sheet;

        internal ExcelColumnCollection(ExcelWorksheet sheet) { this.sheet = sheet; }

        public int Count => sheet.ColumnCount;
    }
}
