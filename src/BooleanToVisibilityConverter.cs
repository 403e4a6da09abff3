/*
 * Converts a binding value to visibility for one-way bindings: only a boxed true gives Visible,
 * while false, null or any non-bool gives Collapsed; converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Craigslist
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool) && ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
