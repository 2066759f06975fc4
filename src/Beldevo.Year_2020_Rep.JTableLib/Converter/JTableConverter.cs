/*
 * Two WPF value converters turn a ModelJTableDataState into display values based on its ZXXCFMode.
 * DataStateZXXCFConverter gives a label for the "text" or "button" slot selected by
 * ConverterParameter, and DataStateVisibilityConverter shows an element only when the mode is
 * above zero. Both are one-way; ConvertBack throws.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.JTableLib.Converter
{
    /// <summary>
    /// 转换状态到显示文字
    /// </summary>
    public class DataStateZXXCFConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Either a null value or a null parameter yields an empty label.
            if (value == null) return string.Empty;
            if (parameter == null) return string.Empty;

            if (value is ModelJTableDataState)
            {
                string rs = string.Empty;
                ModelJTableDataState stat = value as ModelJTableDataState;
                // "text" names the current mode (automatic or manual split), while "button" names
                // the switch to the other mode; any other parameter, mode NOT, or an unknown mode
                // returns "".
                switch (parameter.ToString())
                {
                    case "text":
                        switch (stat.ZXXCFMode)
                        {
                            case (sbyte)ZXXCFMODEEnum.NOT:
                                break;
                            case (sbyte)ZXXCFMODEEnum.XX:
                                rs = "自动拆分";
                                break;
                            case (sbyte)ZXXCFMODEEnum.ZXX:
                                rs = "手动拆分";
                                break;
                            default:
                                break;
                        }
                        break;
                    case "button":
                        switch (stat.ZXXCFMode)
                        {
                            case (sbyte)ZXXCFMODEEnum.NOT:
                                break;
                            case (sbyte)ZXXCFMODEEnum.XX:
                                rs = "转换手动拆分";
                                break;
                            case (sbyte)ZXXCFMODEEnum.ZXX:
                                rs = "转换自动拆分";
                                break;
                            default:
                                break;
                        }
                        break;
                    default:
                        break;
                }
                return rs;
            }
            else return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    /// <summary>
    /// 转换状态到可见性
    /// </summary>
    public class DataStateVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, or any type other than ModelJTableDataState, is collapsed.
            if (value == null) return Visibility.Collapsed;
            if (value is ModelJTableDataState)
            {
                ModelJTableDataState stat = value as ModelJTableDataState;
                // Example: mode 0 gives Collapsed, mode 1 gives Visible, and a negative mode gives
                // Collapsed.
                return stat.ZXXCFMode > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            else return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
