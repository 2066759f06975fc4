// Stand-in for GrapeCity Spread for WPF (GrapeCity.Windows.SpreadSheet.Data): named styles, the number formatter
// and the number validator a cell can carry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;

namespace GrapeCity.Windows.SpreadSheet.Data
{
    #region Named styles

    /// <summary>A named style; a cell refers to it through <see cref="Cell.StyleName"/>.</summary>
    public class StyleInfo
    {
        public string Name { get; set; }
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public BorderLine BorderLeft { get; set; }
        public BorderLine BorderRight { get; set; }
        public BorderLine BorderTop { get; set; }
        public BorderLine BorderBottom { get; set; }
        public CellHorizontalAlignment HorizontalAlignment { get; set; }
    }

    /// <summary>A cell border of one colour.</summary>
    public class BorderLine
    {
        public BorderLine(Color color)
        {
            Color = color;
        }

        public Color Color { get; private set; }
    }

    /// <summary>The named styles of a sheet. Adding a style under a name already present replaces it.</summary>
    public class NamedStyleCollection
    {
        private readonly Dictionary<string, StyleInfo> styles = new Dictionary<string, StyleInfo>();

        public void Add(StyleInfo style)
        {
            if (style == null)
                throw new ArgumentNullException(nameof(style));
            styles[style.Name ?? string.Empty] = style;
        }

        internal StyleInfo Find(string name)
        {
            StyleInfo style;
            return name != null && styles.TryGetValue(name, out style) ? style : null;
        }
    }

    #endregion

    #region Formatter

    /// <summary>
    /// Number format of a cell (Excel-style codes such as "#,##0.00", which .NET formats the same way).
    /// Numbers are shown with the code; other values as they are.
    /// </summary>
    public class GeneralFormatter
    {
        public GeneralFormatter(string formatString)
        {
            FormatString = formatString;
        }

        internal string FormatString { get; private set; }

        internal string Format(object value)
        {
            if (Cell.IsNumber(value) && !string.IsNullOrEmpty(FormatString))
                return ((IFormattable)value).ToString(FormatString, CultureInfo.CurrentCulture);
            return Cell.GeneralText(value);
        }
    }

    #endregion

    #region Validator

    /// <summary>A number validator: the cell accepts numbers (integers if asked) compared with one or two bounds.</summary>
    public class DataValidator
    {
        private ComparisonOperator comparison;
        private object value1;
        private object value2;
        private bool integerOnly;

        public static DataValidator CreateNumberValidator(ComparisonOperator comparison, object low, object high, bool integerOnly)
        {
            DataValidator validator = new DataValidator();
            validator.comparison = comparison;
            validator.value1 = low;
            validator.value2 = high;
            validator.integerOnly = integerOnly;
            return validator;
        }

        public string InputTitle { get; set; }
        public string InputMessage { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
        public ErrorStyle ErrorStyle { get; set; }
        public bool ShowErrorMessage { get; set; }
        public bool ShowInputMessage { get; set; }

        /// <summary>Whether the value passes the validator (null, the empty cell, passes).</summary>
        internal bool IsValid(object value)
        {
            if (value == null)
                return true;
            double number;
            if (!TryNumber(value, out number))
                return false;
            if (integerOnly && Math.Floor(number) != number)
                return false;
            double low, high;
            if (!TryNumber(value1, out low) || !TryNumber(value2, out high))
                return false;
            bool between = number >= Math.Min(low, high) && number <= Math.Max(low, high);
            switch (comparison)
            {
                case ComparisonOperator.NotBetween:
                    return !between;
                default:
                    throw new NotSupportedException(comparison.ToString());
            }
        }

        private static bool TryNumber(object value, out double number)
        {
            if (Cell.IsNumber(value))
            {
                number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }
            return double.TryParse(Convert.ToString(value, CultureInfo.CurrentCulture), NumberStyles.Float | NumberStyles.AllowThousands,
                CultureInfo.CurrentCulture, out number);
        }
    }

    #endregion
}
