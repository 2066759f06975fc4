// Stand-in for GemBox.Spreadsheet (commercial, not served by any registry): the members this code base
// calls, handing every call on to NPOI (HSSF for .xls, XSSF for .xlsx).
using System.Collections.Generic;
using NPOI.SS.UserModel;

namespace GemBox.Spreadsheet
{
    /// <summary>
    /// Copies one NPOI sheet into another of the same kind (the callers copy .xls sheets into .xls workbooks):
    /// values (formulas as their cached values), row heights, hidden rows and columns, column widths,
    /// merged cells, protection and styles (cloned whole).
    /// </summary>
    internal static class SheetCopier
    {
        public static void Copy(ISheet from, ISheet to)
        {
            var styles = new Dictionary<short, ICellStyle>();
            int columns = 0;
            for (int r = from.FirstRowNum; r <= from.LastRowNum; r++)
            {
                IRow source = from.GetRow(r);
                if (source == null)
                    continue;
                IRow target = to.CreateRow(r);
                target.Height = source.Height;
                target.ZeroHeight = source.ZeroHeight;
                foreach (ICell cell in source.Cells)
                {
                    ICell copy = target.CreateCell(cell.ColumnIndex);
                    CopyValue(cell, copy);
                    copy.CellStyle = MapStyle(cell.CellStyle, from.Workbook, to.Workbook, styles);
                    if (cell.ColumnIndex + 1 > columns)
                        columns = cell.ColumnIndex + 1;
                }
            }
            for (int c = 0; c < columns; c++)
            {
                to.SetColumnWidth(c, from.GetColumnWidth(c));
                to.SetColumnHidden(c, from.IsColumnHidden(c));
            }
            for (int i = 0; i < from.NumMergedRegions; i++)
                to.AddMergedRegion(from.GetMergedRegion(i));
            if (from.Protect)
                to.ProtectSheet(string.Empty);
        }

        private static void CopyValue(ICell from, ICell to)
        {
            CellType type = from.CellType == CellType.Formula ? from.CachedFormulaResultType : from.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    to.SetCellValue(from.NumericCellValue);
                    break;
                case CellType.String:
                    to.SetCellValue(from.StringCellValue);
                    break;
                case CellType.Boolean:
                    to.SetCellValue(from.BooleanCellValue);
                    break;
                case CellType.Error:
                    to.SetCellErrorValue(from.ErrorCellValue);
                    break;
            }
        }

        private static ICellStyle MapStyle(ICellStyle style, IWorkbook fromBook, IWorkbook toBook, Dictionary<short, ICellStyle> done)
        {
            if (fromBook == toBook)
                return style;
            if (done.TryGetValue(style.Index, out ICellStyle mapped))
                return mapped;

            mapped = toBook.CreateCellStyle();
            mapped.CloneStyleFrom(style);
            done.Add(style.Index, mapped);
            return mapped;
        }
    }
}
