// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.Data): one cell of a worksheet and its state.
using System;
using System.Globalization;
using System.Windows.Media;

namespace GrapeCity.Windows.SpreadSheet.Data
{
    /// <summary>
    /// A cell: value, formula, format, colours, lock, named style and validator. Every change raises the
    /// sheet's CellChanged with the property name (unless events are suspended).
    /// A formula cell's value is the formula result (computed through NPOI); assigning a value to it keeps the
    /// formula, and clearing the formula keeps the last result as the value.
    /// </summary>
    public class Cell
    {
        private readonly Worksheet sheet;
        private readonly int row;
        private readonly int column;

        // Filled directly by the Excel loader; otherwise changed only through the properties.
        internal object value;
        internal string formula;
        internal Brush background;
        internal bool locked = true;
        private Brush foreground;
        private GeneralFormatter formatter;
        private string styleName;
        private DataValidator dataValidator;

        internal Cell(Worksheet sheet, int row, int column)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
        }

        internal int RowIndex
        {
            get { return row; }
        }

        internal int ColumnIndex
        {
            get { return column; }
        }

        public Row Row
        {
            get { return new Row(sheet, row, 1); }
        }

        public Column Column
        {
            get { return new Column(sheet, column, 1); }
        }

        #region Value, text and formula

        public object Value
        {
            get { return string.IsNullOrEmpty(formula) ? value : sheet.Workbook.Calculate(sheet, this); }
            set { SetValue(value, true); }
        }

        /// <summary>The value as shown (through the formatter); setting it parses numbers back to double.</summary>
        public string Text
        {
            get { return formatter != null ? formatter.Format(Value) : GeneralText(Value); }
            set { Value = ParseText(value); }
        }

        /// <summary>The formula without its leading '='; null when the cell has none.</summary>
        public string Formula
        {
            get { return formula; }
            set
            {
                string text = value != null && value.StartsWith("=", StringComparison.Ordinal) ? value.Substring(1) : value;
                if (string.IsNullOrEmpty(text))
                {
                    if (string.IsNullOrEmpty(formula))
                        return;
                    object lastResult = Value;
                    formula = null;
                    this.value = lastResult;
                }
                else
                {
                    formula = text;
                }
                sheet.Mirror(this);
                sheet.RaiseCellChanged(this, "Formula");
            }
        }

        internal void SetValue(object newValue, bool raiseCellChanged)
        {
            object old = Value;
            value = newValue;
            sheet.Mirror(this);
            if (raiseCellChanged && !Equals(old, newValue))
                sheet.RaiseCellChanged(this, "Value");
        }

        #endregion

        #region Appearance and editing

        public Brush Background
        {
            get { return background; }
            set
            {
                background = value;
                sheet.RaiseCellChanged(this, "Background");
            }
        }

        /// <summary>The background shown: the cell's own, else its named style's, else none (null).</summary>
        public Brush ActualBackground
        {
            get
            {
                if (background != null)
                    return background;
                StyleInfo style = sheet.NamedStyles.Find(styleName);
                return style != null ? style.Background : null;
            }
        }

        public Brush Foreground
        {
            get { return foreground; }
            set
            {
                foreground = value;
                sheet.RaiseCellChanged(this, "Foreground");
            }
        }

        public GeneralFormatter Formatter
        {
            get { return formatter; }
            set
            {
                formatter = value;
                sheet.RaiseCellChanged(this, "Formatter");
            }
        }

        public string StyleName
        {
            get { return styleName; }
            set
            {
                styleName = value;
                sheet.RaiseCellChanged(this, "StyleName");
            }
        }

        /// <summary>Locked cells cannot be edited or pasted into while the sheet is protected. New cells are locked.</summary>
        public bool Locked
        {
            get { return locked; }
            set
            {
                locked = value;
                sheet.RaiseCellChanged(this, "Locked");
            }
        }

        public DataValidator DataValidator
        {
            get { return dataValidator; }
            set
            {
                dataValidator = value;
                sheet.RaiseCellChanged(this, "DataValidator");
            }
        }

        #endregion

        #region Text conversion

        internal static bool IsNumber(object value)
        {
            return value is double || value is float || value is decimal || value is int || value is long || value is short
                || value is byte || value is sbyte || value is uint || value is ulong || value is ushort;
        }

        internal static string GeneralText(object value)
        {
            if (value == null || value is DBNull)
                return string.Empty;
            IFormattable formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.CurrentCulture) : value.ToString();
        }

        /// <summary>Entered text to a value: empty → null, a number (thousands separators allowed) → double, else the text.</summary>
        internal static object ParseText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            double number;
            if (double.TryParse(text.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out number))
                return number;
            return text;
        }

        #endregion
    }
}
