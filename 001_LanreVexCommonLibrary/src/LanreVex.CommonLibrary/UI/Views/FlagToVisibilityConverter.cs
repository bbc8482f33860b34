using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LanreVex.CommonLibrary.UI.Views
{
    /// <summary>
    /// Shows an element when the bound flags hold the flag given as converter parameter.
    /// </summary>
    public class FlagToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum flags && parameter is Enum flag && flags.HasFlag(flag) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
