// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.UI.GcSpreadSheet): the spreadsheet control.
// It holds a workbook and one SpreadView (key map, viewport); there is no cell renderer, typed entry or clipboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Windows.SpreadSheet.Data;

namespace GrapeCity.Windows.SpreadSheet.UI
{
    public class GcSpreadSheet : Control
    {
        private readonly Workbook workbook = new Workbook();
        private readonly SpreadView view;
        private bool autoRefresh = true;

        public GcSpreadSheet()
        {
            view = new SpreadView(this);
            AddVisualChild(view);
            workbook.ActiveCellChanged += Workbook_ActiveCellChanged;
        }

        #region Workbook and files

        public Workbook Workbook
        {
            get { return workbook; }
        }

        public Worksheet ActiveSheet
        {
            get { return workbook.ActiveSheet; }
        }

        public List<Worksheet> Sheets
        {
            get { return workbook.Sheets; }
        }

        public SpreadView View
        {
            get { return view; }
        }

        /// <summary>Loads an Excel file (.xls or .xlsx) in place of the current sheets.</summary>
        public void OpenExcel(string filePath)
        {
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Open(stream);
        }

        /// <summary>
        /// Loads a spreadsheet from a stream. The stand-in reads the workbook formats NPOI reads (.xls, .xlsx),
        /// whatever the file is called; it does not read GrapeCity's own XML format.
        /// </summary>
        public void OpenXml(Stream stream)
        {
            Open(stream);
        }

        /// <summary>Loads a spreadsheet file; see <see cref="OpenXml(Stream)"/>.</summary>
        public void OpenXml(string filePath)
        {
            OpenExcel(filePath);
        }

        private void Open(Stream stream)
        {
            workbook.Load(stream);
            view.Reset();
            Invalidate();
        }

        /// <summary>Writes every sheet to the stream as a BIFF8 .xls workbook, synchronously; the stream stays open.</summary>
        public void SaveExcel(Stream stream, ExcelFileFormat fileFormat, ExcelSaveFlags saveFlags)
        {
            workbook.Save(stream);
        }

        #endregion

        #region Viewport

        /// <summary>The stand-in has one row viewport (no split panes): index 0.</summary>
        public int GetActiveRowViewportIndex()
        {
            return 0;
        }

        /// <summary>Scrolls the viewport so that the row is at the given position.</summary>
        public void ShowRow(int rowViewportIndex, int row, VerticalPosition verticalPosition)
        {
            view.ShowRow(rowViewportIndex, row, verticalPosition);
        }

        /// <summary>Scrolls the viewport so that the column is at the given position.</summary>
        public void ShowColumn(int columnViewportIndex, int column, HorizontalPosition horizontalPosition)
        {
            view.ShowColumn(columnViewportIndex, column, horizontalPosition);
        }

        public void ShowActiveCell(VerticalPosition verticalPosition, HorizontalPosition horizontalPosition)
        {
            ShowRow(GetActiveRowViewportIndex(), ActiveSheet.ActiveRowIndex, verticalPosition);
            ShowColumn(0, ActiveSheet.ActiveColumnIndex, horizontalPosition);
        }

        /// <summary>Redraws the control.</summary>
        public void Invalidate()
        {
            InvalidateVisual();
            view.InvalidateVisual();
        }

        #endregion

        #region Events and calculation

        public void SuspendEvent()
        {
            workbook.SuspendEvent();
        }

        public void ResumeEvent()
        {
            workbook.ResumeEvent();
        }

        public void SuspendCalcService()
        {
            workbook.SuspendCalcService();
        }

        public void ResumeCalcService()
        {
            workbook.ResumeCalcService();
        }

        /// <summary>When false, formula cells keep their last result.</summary>
        public bool AutoRecalculation
        {
            get { return workbook.AutoRecalculation; }
            set { workbook.AutoRecalculation = value; }
        }

        /// <summary>Whether the control redraws by itself; turning it back on redraws.</summary>
        public bool AutoRefresh
        {
            get { return autoRefresh; }
            set
            {
                autoRefresh = value;
                if (value)
                    Invalidate();
            }
        }

        /// <summary>The active cell of the active sheet moved (by a key, or by SetActiveCell).</summary>
        public event EventHandler<EnterCellEventArgs> EnterCell;
        public event EventHandler<ViewportEventArgs> TopRowChanged;
        public event EventHandler<ViewportEventArgs> LeftColumnChanged;

#pragma warning disable CS0067 // clicks, typed entry, the clipboard and drag and drop are not in the stand-in: never raised
        public event EventHandler<CellClickEventArgs> CellClick;
        public event EventHandler<CellClickEventArgs> CellDoubleClick;
        public event EventHandler<EventArgs> ClipboardChanged;
        public event EventHandler<ClipboardPastingEventArgs> ClipboardPasting;
        public event EventHandler<ValidationPastingEventArgs> ValidationPasting;
        public event EventHandler<ValidationErrorEventArgs> ValidationError;
        public event EventHandler<ValidationDragDropBlockEventArgs> ValidationDragDropBlock;
#pragma warning restore CS0067

        private void Raise<T>(EventHandler<T> handler, T args)
        {
            if (handler != null && !workbook.EventsSuspended)
                handler(this, args);
        }

        private void Workbook_ActiveCellChanged(Worksheet sheet)
        {
            if (sheet == ActiveSheet)
                Raise(EnterCell, new EnterCellEventArgs(sheet.ActiveRowIndex, sheet.ActiveColumnIndex));
        }

        internal void OnTopRowChanged(ViewportEventArgs e)
        {
            Raise(TopRowChanged, e);
        }

        internal void OnLeftColumnChanged(ViewportEventArgs e)
        {
            Raise(LeftColumnChanged, e);
        }

        #endregion

        #region Options

        // Options of the real control's renderer, mouse handling, typed entry and clipboard, which the stand-in does
        // not have; they are kept.
        public bool Protect { get; set; }
        public bool AutoClipboard { get; set; } = true;
        public ClipboardPasteOptions ClipBoardOptions { get; set; }
        public bool CanUserEditFormula { get; set; } = true;
        public Visibility TabStripVisibility { get; set; } = Visibility.Visible;
        public bool TabStripEditable { get; set; } = true;
        public bool TabStripInsertTab { get; set; } = true;
        public bool CanUserDragDrop { get; set; } = true;
        public bool CanUserDragFill { get; set; } = true;
        public bool CanUserUndo { get; set; } = true;
        public bool CanUserZoom { get; set; } = true;
        public bool ShowDragDropTip { get; set; } = true;
        public bool ShowDragFillTip { get; set; } = true;
        public bool ShowColumnRangeGroup { get; set; } = true;
        public bool ShowRowRangeGroup { get; set; } = true;
        public bool ShowFreezeLine { get; set; } = true;

        #endregion

        #region Layout (the view is the only visual child and draws the background)

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == BackgroundProperty && view != null)
                view.InvalidateVisual();
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException(nameof(index));
            return view;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            view.Measure(constraint);
            return view.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            view.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        #endregion
    }
}
