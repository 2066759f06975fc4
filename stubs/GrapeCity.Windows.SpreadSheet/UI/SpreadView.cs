// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.UI.SpreadView): the view of a GcSpreadSheet.
// It keeps the viewport (top row, left column), runs the key map, takes typed entries into the active cell and
// copies and pastes cells. It draws its owner's background only.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Windows.SpreadSheet.Data;

namespace GrapeCity.Windows.SpreadSheet.UI
{
    public class SpreadView : Control
    {
        private readonly GcSpreadSheet owner;
        private int topRow;
        private int leftColumn;
        private string editText;   // the entry being typed into the active cell; null when not editing
        private Worksheet clipboardSheet;
        private CellRange clipboardRange;
        private bool clipboardIsCut;

        internal SpreadView(GcSpreadSheet owner)
        {
            this.owner = owner;
            Focusable = true;
            KeyMap = new Dictionary<KeyStroke, SpreadAction>
            {
                { new KeyStroke(Key.Up, ModifierKeys.None), (sender, e) => MoveActiveCell(-1, 0, e) },
                { new KeyStroke(Key.Down, ModifierKeys.None), (sender, e) => MoveActiveCell(1, 0, e) },
                { new KeyStroke(Key.Left, ModifierKeys.None), (sender, e) => MoveActiveCell(0, -1, e) },
                { new KeyStroke(Key.Right, ModifierKeys.None), (sender, e) => MoveActiveCell(0, 1, e) },
                { new KeyStroke(Key.Tab, ModifierKeys.None), (sender, e) => MoveActiveCell(0, 1, e) },
                { new KeyStroke(Key.Return, ModifierKeys.None), (sender, e) => MoveActiveCell(1, 0, e) },
                { new KeyStroke(Key.Escape, ModifierKeys.None), (sender, e) => e.Handled = StopCellEditing(true) },
                { new KeyStroke(Key.C, ModifierKeys.Control), (sender, e) => Copy(false, e) },
                { new KeyStroke(Key.X, ModifierKeys.Control), (sender, e) => Copy(true, e) },
                { new KeyStroke(Key.V, ModifierKeys.Control), (sender, e) => Paste(e) }
            };
        }

        /// <summary>The actions run for key strokes; the defaults move the active cell, cancel an entry and copy/paste.</summary>
        public Dictionary<KeyStroke, SpreadAction> KeyMap { get; private set; }

        /// <summary>Whether a paste raises ValidationPasting first (and is cancelled when the handler says invalid).</summary>
        public bool ValidateForPasting { get; set; }

        /// <summary>Forgets the viewport, entry and clipboard of the previous workbook.</summary>
        internal void Reset()
        {
            topRow = owner.ActiveSheet.FrozenRowCount;
            leftColumn = owner.ActiveSheet.FrozenColumnCount;
            editText = null;
            clipboardSheet = null;
            clipboardRange = null;
        }

        #region Viewport

        public int GetViewportTopRow(int rowViewportIndex)
        {
            CheckViewport(rowViewportIndex);
            return topRow;
        }

        internal void ShowRow(int rowViewportIndex, int row, VerticalPosition position)
        {
            CheckViewport(rowViewportIndex);
            Worksheet sheet = owner.ActiveSheet;
            if (row < sheet.FrozenRowCount)
                return;   // frozen rows are always in view
            double room = position == VerticalPosition.Top ? 0 : (ViewportHeight(sheet) + sheet.Rows[row].ActualHeight) / 2;
            SetTopRow(FirstInView(row, sheet.FrozenRowCount, room, i => sheet.Rows[i].ActualHeight));
        }

        internal void ShowColumn(int columnViewportIndex, int column, HorizontalPosition position)
        {
            CheckViewport(columnViewportIndex);
            Worksheet sheet = owner.ActiveSheet;
            if (column < sheet.FrozenColumnCount)
                return;   // frozen columns are always in view
            double room = ViewportWidth(sheet);
            if (position == HorizontalPosition.Center)
                room = (room + sheet.Columns[column].ActualWidth) / 2;
            SetLeftColumn(FirstInView(column, sheet.FrozenColumnCount, room, i => sheet.Columns[i].ActualWidth));
        }

        /// <summary>Scrolls as little as needed to bring (row, column) into view.</summary>
        private void ScrollIntoView(int row, int column)
        {
            Worksheet sheet = owner.ActiveSheet;
            if (row >= sheet.FrozenRowCount)
            {
                int first = FirstInView(row, sheet.FrozenRowCount, ViewportHeight(sheet), i => sheet.Rows[i].ActualHeight);
                if (row < topRow)
                    SetTopRow(row);
                else if (topRow < first)
                    SetTopRow(first);
            }
            if (column >= sheet.FrozenColumnCount)
            {
                int first = FirstInView(column, sheet.FrozenColumnCount, ViewportWidth(sheet), i => sheet.Columns[i].ActualWidth);
                if (column < leftColumn)
                    SetLeftColumn(column);
                else if (leftColumn < first)
                    SetLeftColumn(first);
            }
        }

        /// <summary>The lowest first line (not below <paramref name="floor"/>) from which lines up to <paramref name="index"/> fit in <paramref name="room"/>.</summary>
        private static int FirstInView(int index, int floor, double room, Func<int, double> size)
        {
            int first = index;
            double used = size(index);
            while (first > floor && used + size(first - 1) <= room)
            {
                first--;
                used += size(first);
            }
            return first;
        }

        private double ViewportHeight(Worksheet sheet)
        {
            double height = ActualHeight;
            for (int i = 0; i < sheet.FrozenRowCount; i++)
                height -= sheet.Rows[i].ActualHeight;
            return Math.Max(0, height);
        }

        private double ViewportWidth(Worksheet sheet)
        {
            double width = ActualWidth;
            for (int i = 0; i < sheet.FrozenColumnCount; i++)
                width -= sheet.Columns[i].ActualWidth;
            return Math.Max(0, width);
        }

        private void SetTopRow(int row)
        {
            if (row == topRow)
                return;
            int old = topRow;
            topRow = row;
            owner.OnTopRowChanged(new ViewportEventArgs(old, row));
        }

        private void SetLeftColumn(int column)
        {
            if (column == leftColumn)
                return;
            int old = leftColumn;
            leftColumn = column;
            owner.OnLeftColumnChanged(new ViewportEventArgs(old, column));
        }

        private static void CheckViewport(int viewportIndex)
        {
            if (viewportIndex != 0)
                throw new ArgumentOutOfRangeException(nameof(viewportIndex), "The stand-in has one viewport, index 0.");
        }

        #endregion

        #region Keyboard and editing

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (key == Key.Back && editText != null)
            {
                if (editText.Length > 0)
                    editText = editText.Substring(0, editText.Length - 1);
                e.Handled = true;
                return;
            }
            SpreadAction action;
            if (KeyMap.TryGetValue(new KeyStroke(key, Keyboard.Modifiers), out action) && action != null)
            {
                ActionEventArgs args = new ActionEventArgs();
                action(this, args);
                e.Handled = args.Handled;
            }
        }

        /// <summary>Typed text starts (or extends) an entry into the active cell, if that cell may be edited.</summary>
        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            if (e.Handled || string.IsNullOrEmpty(e.Text) || char.IsControl(e.Text[0]))
                return;
            Worksheet sheet = owner.ActiveSheet;
            Cell cell = sheet.Cells[sheet.ActiveRowIndex, sheet.ActiveColumnIndex];
            if (cell == null || !IsEditable(sheet, cell))
                return;
            editText = (editText ?? string.Empty) + e.Text;
            e.Handled = true;
        }

        /// <summary>A click on a cell makes it the active cell and raises the owner's CellClick (CellDoubleClick on a second click).</summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Focus();
            Worksheet sheet = owner.ActiveSheet;
            Point point = e.GetPosition(this);
            int row = HitIndex(point.Y, sheet.FrozenRowCount, topRow, sheet.RowCount, i => sheet.Rows[i].ActualHeight);
            int column = HitIndex(point.X, sheet.FrozenColumnCount, leftColumn, sheet.ColumnCount, i => sheet.Columns[i].ActualWidth);
            if (row < 0 || column < 0)
                return;
            StopCellEditing(false);
            sheet.SetActiveCell(row, column);
            owner.OnCellClick(new CellClickEventArgs(SheetArea.Cells, row, column), e.ClickCount);
        }

        /// <summary>The line at <paramref name="offset"/>: the frozen lines first, then those from <paramref name="first"/>; -1 past the last.</summary>
        private static int HitIndex(double offset, int frozen, int first, int count, Func<int, double> size)
        {
            for (int i = 0; i < count; i++)
            {
                if (i == frozen && i < first)
                    i = first;   // the lines scrolled out of view
                if (i >= count)
                    break;
                offset -= size(i);
                if (offset < 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Ends the entry being typed. Unless cancelled it goes into the active cell: '=' text as the formula (when the
        /// user may edit formulas), else as a value; a value the cell's validator refuses raises ValidationError and
        /// is dropped. Returns whether an entry was being typed.
        /// </summary>
        public bool StopCellEditing(bool cancel)
        {
            if (editText == null)
                return false;
            string text = editText;
            editText = null;
            if (cancel)
                return true;
            Worksheet sheet = owner.ActiveSheet;
            int row = sheet.ActiveRowIndex;
            int column = sheet.ActiveColumnIndex;
            Cell cell = sheet.Cells[row, column];
            if (cell == null)
                return true;
            if (text.StartsWith("=", StringComparison.Ordinal) && owner.CanUserEditFormula)
            {
                cell.Formula = text;
                return true;
            }
            object value = Cell.ParseText(text);
            if (cell.DataValidator != null && !cell.DataValidator.IsValid(value))
            {
                owner.OnValidationError(new ValidationErrorEventArgs(row, column));
                return true;   // DataValidationResult.Discard, the only result the stand-in has
            }
            cell.Value = value;
            return true;
        }

        private void MoveActiveCell(int rowStep, int columnStep, ActionEventArgs e)
        {
            StopCellEditing(false);
            Worksheet sheet = owner.ActiveSheet;
            if (sheet.RowCount == 0 || sheet.ColumnCount == 0)
                return;
            int row = Math.Max(0, Math.Min(sheet.RowCount - 1, sheet.ActiveRowIndex + rowStep));
            int column = Math.Max(0, Math.Min(sheet.ColumnCount - 1, sheet.ActiveColumnIndex + columnStep));
            sheet.SetActiveCell(row, column);
            ScrollIntoView(row, column);
            e.Handled = true;
        }

        private bool IsEditable(Worksheet sheet, Cell cell)
        {
            return !((owner.Protect || sheet.Protect) && cell.Locked);
        }

        #endregion

        #region Clipboard (inside the control)

        private void Copy(bool cut, ActionEventArgs e)
        {
            Worksheet sheet = owner.ActiveSheet;
            if (!owner.AutoClipboard || sheet.Selections.Count == 0)
                return;
            StopCellEditing(false);
            clipboardSheet = sheet;
            clipboardRange = sheet.Selections[0];
            clipboardIsCut = cut;
            owner.OnClipboardChanged();
            e.Handled = true;
        }

        /// <summary>Pastes the copied values at the selection into the cells that may be edited (values only).</summary>
        private void Paste(ActionEventArgs e)
        {
            Worksheet sheet = owner.ActiveSheet;
            if (!owner.AutoClipboard || clipboardRange == null || sheet.Selections.Count == 0)
                return;
            StopCellEditing(false);
            CellRange from = clipboardRange;
            CellRange to = new CellRange(sheet.Selections[0].Row, sheet.Selections[0].Column, from.RowCount, from.ColumnCount);
            owner.OnClipboardPasting(new ClipboardPastingEventArgs(clipboardIsCut, owner.ClipBoardOptions));
            e.Handled = true;
            if (ValidateForPasting)
            {
                ValidationPastingEventArgs validation = new ValidationPastingEventArgs(to);
                owner.OnValidationPasting(validation);
                if (validation.IsInvalid)
                    return;
            }
            object[,] values = new object[from.RowCount, from.ColumnCount];
            for (int r = 0; r < from.RowCount; r++)
                for (int c = 0; c < from.ColumnCount; c++)
                    values[r, c] = clipboardSheet.GetValue(from.Row + r, from.Column + c);
            for (int r = 0; r < from.RowCount; r++)
            {
                for (int c = 0; c < from.ColumnCount; c++)
                {
                    Cell target = sheet.Cells[to.Row + r, to.Column + c];
                    if (target != null && IsEditable(sheet, target))
                        target.Value = values[r, c];
                }
            }
            if (clipboardIsCut)
            {
                for (int r = 0; r < from.RowCount; r++)
                {
                    for (int c = 0; c < from.ColumnCount; c++)
                    {
                        if (clipboardSheet == sheet && to.Contains(from.Row + r, from.Column + c))
                            continue;
                        Cell source = clipboardSheet.Cells[from.Row + r, from.Column + c];
                        if (source != null && IsEditable(clipboardSheet, source))
                            source.Value = null;
                    }
                }
                clipboardRange = null;
            }
        }

        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(owner.Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }
    }
}
