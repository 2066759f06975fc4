// Stand-in for GemBox.Spreadsheet (commercial, not served by any registry): the members this code base
// calls, handing every call on to NPOI (HSSF for .xls, XSSF for .xlsx).
using System;
using System.Collections;
using System.Collections.Generic;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    /// <summary>The rows of a sheet. Any index ≥ 0 may be used; rows past the used range read as empty.</summary>
    public class ExcelRowCollection : IEnumerable<ExcelRow>
    {
        private readonly ExcelWorksheet sheet;

        internal ExcelRowCollection(ExcelWorksheet sheet) { this.sheet = sheet; }

        /// <summary>Last used row index + 1; 0 for an empty sheet.</summary>
        public int Count => sheet.Sheet.PhysicalNumberOfRows == 0 ? 0 : sheet.Sheet.LastRowNum + 1;

        public ExcelRow this[int index]
        {
            get
            {
                if (index < 0)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return new ExcelRow(sheet, index);
            }
        }

        /// <summary>Rows 0 .. Count-1 by index, so writing cells while enumerating is safe.</summary>
        public IEnumerator<ExcelRow> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return new ExcelRow(sheet, i);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>One row (0-based Index). The NPOI row is created only when something is written.</summary>
    public class ExcelRow
    {
        internal ExcelRow(ExcelWorksheet sheet, int index)
        {
            Sheet = sheet;
            Index = index;
            Cells = new CellRange(this);
        }

        internal ExcelWorksheet Sheet { get; }

        public int Index { get; }

        public CellRange Cells { get; }

        public bool Hidden
        {
            get => NpoiRow?.ZeroHeight ?? false;
            set
            {
                if (value || NpoiRow != null)
                    GetOrCreateNpoiRow().ZeroHeight = value;
            }
        }

        internal IRow NpoiRow => Sheet.Sheet.GetRow(Index);

        internal IRow GetOrCreateNpoiRow() => NpoiRow ?? Sheet.Sheet.CreateRow(Index);
    }

    /// <summary>The cells of one row. Any column ≥ 0 may be used; unused cells read as null.</summary>
    public class CellRange
    {
        private readonly ExcelRow row;

        internal CellRange(ExcelRow row) { this.row = row; }

        public ExcelCell this[int column]
        {
            get
            {
                if (column < 0)
                    throw new ArgumentOutOfRangeException(nameof(column));
                return new ExcelCell(row, column);
            }
        }
    }

    /// <summary>One cell.</summary>
    public class ExcelCell
    {
        private readonly ExcelRow row;
        private readonly int column;

        internal ExcelCell(ExcelRow row, int column)
        {
            this.row = row;
            this.column = column;
        }

        /// <summary>
        /// Text → string, number → double (DateTime when the cell has a date format), boolean → bool,
        /// error → its text ("#DIV/0!"), formula → its cached value, blank or missing → null.
        /// Setting a string writes text; setting null blanks the cell (the only writes the code makes).
        /// </summary>
        public object Value
        {
            get
            {
                ICell cell = row.NpoiRow?.GetCell(column);
                if (cell == null)
                    return null;
                CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                switch (type)
                {
                    case CellType.String:
                        return cell.StringCellValue;
                    case CellType.Numeric:
                        if (DateUtil.IsCellDateFormatted(cell))
                            return DateUtil.GetJavaDate(cell.NumericCellValue);
                        return cell.NumericCellValue;
                    case CellType.Boolean:
                        return cell.BooleanCellValue;
                    case CellType.Error:
                        return FormulaError.ForInt(cell.ErrorCellValue).String;
                    default:
                        return null;
                }
            }
            // Only strings and null can be written here: any other value fails the cast to string,
            // unlike GemBox, whose Value also takes numbers, dates and booleans.
            set
            {
                IRow npoiRow = value == null ? row.NpoiRow : row.GetOrCreateNpoiRow();
                ICell cell = npoiRow?.GetCell(column);
                if (value == null)
                {
                    cell?.SetBlank();
                    return;
                }
                (cell ?? npoiRow.CreateCell(column)).SetCellValue((string)value);
                row.Sheet.CellsChanged();
            }
        }
    }
}
