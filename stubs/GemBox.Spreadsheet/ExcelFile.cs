// Stand-in for GemBox.Spreadsheet (commercial, not served by any registry): the members this code base
// calls, handing every call on to NPOI (HSSF for .xls, XSSF for .xlsx).
using System;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace GemBox.Spreadsheet
{
    /// <summary>GemBox's licence-key call. This replacement accepts any key and gates nothing.</summary>
    public static class SpreadsheetInfo
    {
        public static void SetLicense(string key)
        {
        }
    }

    /// <summary>Which file format to read from a stream.</summary>
    public class LoadOptions
    {
        internal bool Xls { get; }

        private LoadOptions(bool xls) { Xls = xls; }

        public static LoadOptions XlsDefault { get; } = new LoadOptions(true);
        public static LoadOptions XlsxDefault { get; } = new LoadOptions(false);
    }

    /// <summary>The caller's save option; the workbook is written in the format it already has (xls here).</summary>
    public class SaveOptions
    {
        private SaveOptions() { }

        public static SaveOptions XlsDefault { get; } = new SaveOptions();
    }

    /// <summary>A workbook: one NPOI workbook and the wrappers of its sheets.</summary>
    public class ExcelFile
    {
        internal IWorkbook Book { get; private set; }

        public ExcelWorksheetCollection Worksheets { get; }

        /// <summary>An empty workbook (no sheets). Its format is settled by the first sheet copied into it.</summary>
        public ExcelFile() : this(new XSSFWorkbook())
        {
        }

        private ExcelFile(IWorkbook book)
        {
            Book = book;
            Worksheets = new ExcelWorksheetCollection(this);
        }

        #region Load

        /// <summary>Loads a file; ".xls" is read as BIFF8, anything else as xlsx.</summary>
        public static ExcelFile Load(string path)
        {
            return LoadFile(path, IsXlsPath(path));
        }

        public static ExcelFile Load(string path, LoadOptions options)
        {
            return LoadFile(path, options.Xls);
        }

        public static ExcelFile Load(Stream stream, LoadOptions options)
        {
            IWorkbook book = options.Xls ? new HSSFWorkbook(stream) : (IWorkbook)new XSSFWorkbook(stream);
            return new ExcelFile(book);
        }

        private static ExcelFile LoadFile(string path, bool xls)
        {
            // Read the whole file first so that no handle stays open (the same file may be written later).
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var memory = new MemoryStream();
                file.CopyTo(memory);
                memory.Position = 0;
                return Load(memory, xls ? LoadOptions.XlsDefault : LoadOptions.XlsxDefault);
            }
        }

        #endregion

        #region Save

        /// <summary>Saves in the format the workbook has (every caller saves a workbook in the format it was loaded or copied in).</summary>
        public void Save(string path)
        {
            using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                Book.Write(file);
            }
        }

        public void Save(string path, SaveOptions options)
        {
            Save(path);
        }

        #endregion

        #region Helpers

        internal static bool IsXls(IWorkbook book)
        {
            return book is HSSFWorkbook;
        }

        internal static IWorkbook NewBook(bool xls)
        {
            return xls ? new HSSFWorkbook() : (IWorkbook)new XSSFWorkbook();
        }

        private static bool IsXlsPath(string path)
        {
            return string.Equals(Path.GetExtension(path), ".xls", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>A workbook that has no sheet yet takes the kind of the first sheet copied into it, so styles copy whole.</summary>
        internal void UseKindOf(IWorkbook other)
        {
            if (Book.NumberOfSheets == 0 && IsXls(Book) != IsXls(other))
            {
                Book = NewBook(IsXls(other));
            }
        }

        #endregion
    }
}
