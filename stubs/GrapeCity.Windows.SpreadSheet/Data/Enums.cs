// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.Data): the enumerations the code base uses,
// with only the members it names.
using System;

namespace GrapeCity.Windows.SpreadSheet.Data
{
    /// <summary>Part of a sheet. The stand-in keeps cells only (no header cells).</summary>
    public enum SheetArea
    {
        Cells
    }

    /// <summary>File format for <c>GcSpreadSheet.SaveExcel</c>: BIFF8 .xls.</summary>
    public enum ExcelFileFormat
    {
        XLS
    }

    /// <summary>
    /// Save options. The stand-in always saves the sheets as they are (values, formulas, visibility, sizes,
    /// frozen panes) and has no custom properties, so both flags are accepted and change nothing.
    /// </summary>
    [Flags]
    public enum ExcelSaveFlags
    {
        SaveCustomProperties = 1,
        SaveAsViewed = 2
    }

    /// <summary>What a paste copies: values only.</summary>
    public enum ClipboardPasteOptions
    {
        Values
    }

    /// <summary>What <c>Worksheet.CopyTo</c> copies: values only.</summary>
    public enum CopyToOption
    {
        Value
    }

    /// <summary>Comparison of a number validator.</summary>
    public enum ComparisonOperator
    {
        NotBetween
    }

    /// <summary>What happens to an entry that fails validation: it is refused.</summary>
    public enum ErrorStyle
    {
        Stop
    }

    /// <summary>Horizontal alignment of a named style.</summary>
    public enum CellHorizontalAlignment
    {
        Center,
        Right
    }
}
