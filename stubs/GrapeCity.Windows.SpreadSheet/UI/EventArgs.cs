// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.UI): arguments of the control's events.
using System;
using GrapeCity.Windows.SpreadSheet.Data;
using GrapeCity.Windows.SpreadSheet.UI.UndoRedo;

namespace GrapeCity.Windows.SpreadSheet.UI
{
    /// <summary>The active cell moved to (Row, Column).</summary>
    public class EnterCellEventArgs : EventArgs
    {
        internal EnterCellEventArgs(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
    }

    /// <summary>A cell (Row, Column) of the sheet area was clicked (CellClick) or double-clicked (CellDoubleClick).</summary>
    public class CellClickEventArgs : EventArgs
    {
        internal CellClickEventArgs(SheetArea sheetArea, int row, int column)
        {
            SheetArea = sheetArea;
            Row = row;
            Column = column;
        }

        public SheetArea SheetArea { get; private set; }
        public int Row { get; private set; }
        public int Column { get; private set; }
    }

    /// <summary>The viewport's top row (or left column) changed from OldIndex to NewIndex.</summary>
    public class ViewportEventArgs : EventArgs
    {
        internal ViewportEventArgs(int oldIndex, int newIndex)
        {
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public int OldIndex { get; private set; }
        public int NewIndex { get; private set; }
    }

    /// <summary>A paste is about to happen; the handler may change what is pasted.</summary>
    public class ClipboardPastingEventArgs : EventArgs
    {
        internal ClipboardPastingEventArgs(bool isCutting, ClipboardPasteOptions pasteOption)
        {
            IsCutting = isCutting;
            PasteOption = pasteOption;
        }

        public bool IsCutting { get; private set; }
        public ClipboardPasteOptions PasteOption { get; set; }
    }

    /// <summary>Pasted data is checked before it lands in ToRange; setting IsInvalid cancels the paste.</summary>
    public class ValidationPastingEventArgs : EventArgs
    {
        internal ValidationPastingEventArgs(CellRange toRange)
        {
            ToRange = toRange;
        }

        public CellRange ToRange { get; private set; }
        public bool IsInvalid { get; set; }
    }

    /// <summary>A drag and drop was blocked by validation (the stand-in has no drag and drop).</summary>
    public class ValidationDragDropBlockEventArgs : EventArgs
    {
    }

    /// <summary>An entry in (Row, Column) failed the cell's validator.</summary>
    public class ValidationErrorEventArgs : EventArgs
    {
        internal ValidationErrorEventArgs(int row, int column)
        {
            Row = row;
            Column = column;
        }

        public int Row { get; private set; }
        public int Column { get; private set; }
        public DataValidationResult ValidationResult { get; set; }
    }
}
