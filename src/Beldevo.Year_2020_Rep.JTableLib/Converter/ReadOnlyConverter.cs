/*
 * A WPF one-way converter that turns a boolean-like value into either a read-only/read-write text
 * label or a red/black brush, chosen by the binding's converter parameter.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Beldevo.Year_2020_Rep.JTableLib.Converter
{
    public class ReadOnlyConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null is returned before the parameter is read, so a null parameter only matters for
            // non-null values.
            if (value == null)
            {
                return value;
            }
            // Throws if the value cannot be converted to a boolean, for example a string other
            // than "True" or "False".
            bool ret = System.Convert.ToBoolean(value);
            switch (parameter.ToString())
            {
                case "text":
                    if (!ret)
                        return "读写";
                    else
                        return "只读";
                case "color":
                    if (!ret)
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Black);
                    else
                        return new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
            }

            // Any parameter other than "text" or "color" returns the value unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Always throws, so bindings must be one-way.
            throw new NotImplementedException();
        }

        #endregion
    }
}
