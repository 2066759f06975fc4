// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.UI.SpreadView): the view of a GcSpreadSheet.
// It keeps the viewport (top row, left column) and runs the key map (Tab and Return move the active cell until the
// library puts its own actions there). It takes no typed entries, has no clipboard and draws its owner's background only.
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

        internal SpreadView(GcSpreadSheet owner)
        {
            this.owner = owner;
            Focusable = true;
            KeyMap = new Dictionary<KeyStroke, SpreadAction>
            {
                { new KeyStroke(Key.Tab, ModifierKeys.None), (sender, e) => MoveActiveCell(0, 1, e) },
                { new KeyStroke(Key.Return, ModifierKeys.None), (sender, e) => MoveActiveCell(1, 0, e) }
            };
        }

        /// <summary>The actions run for key strokes; the defaults (Tab, Return) move the active cell.</summary>
        public Dictionary<KeyStroke, SpreadAction> KeyMap { get; private set; }

        /// <summary>Set by the library; the stand-in has no paste to validate.</summary>
        public bool ValidateForPasting { get; set; }

        /// <summary>Forgets the viewport of the previous workbook.</summary>
        internal void Reset()
        {
            topRow = owner.ActiveSheet.FrozenRowCount;
            leftColumn = owner.ActiveSheet.FrozenColumnCount;
        }

        #region Viewport

        public int GetViewportTopRow(int rowViewportIndex)
        {
            CheckViewport(rowViewportIndex);
            return topRow;
        }

        public int GetViewportLeftColumn(int columnViewportIndex)
        {
            CheckViewport(columnViewportIndex);
            return leftColumn;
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

        /// <summary>
        /// This stub has one viewport and throws for any other index. Spread for WPF allows several
        /// viewports once the sheet is split.
        /// </summary>
        private static void CheckViewport(int viewportIndex)
        {
            if (viewportIndex != 0)
                throw new ArgumentOutOfRangeException(nameof(viewportIndex), "The stand-in has one viewport, index 0.");
        }

        #endregion

        #region Keyboard

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Handled)
                return;
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            SpreadAction action;
            if (KeyMap.TryGetValue(new KeyStroke(key, Keyboard.Modifiers), out action) && action != null)
            {
                ActionEventArgs args = new ActionEventArgs();
                action(this, args);
                e.Handled = args.Handled;
            }
        }

        /// <summary>The stand-in takes no typed entries, so there is never one to end: returns false.</summary>
        public bool StopCellEditing(bool cancel)
        {
            return false;
        }

        private void MoveActiveCell(int rowStep, int columnStep, ActionEventArgs e)
        {
            Worksheet sheet = owner.ActiveSheet;
            if (sheet.RowCount == 0 || sheet.ColumnCount == 0)
                return;
            int row = Math.Max(0, Math.Min(sheet.RowCount - 1, sheet.ActiveRowIndex + rowStep));
            int column = Math.Max(0, Math.Min(sheet.ColumnCount - 1, sheet.ActiveColumnIndex + columnStep));
            sheet.SetActiveCell(row, column);
            e.Handled = true;
        }

        #endregion

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(owner.Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }
    }
}
