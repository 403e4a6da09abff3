/*
 * Formats a DateTimeOffset as local time with full month name, day, year and 12-hour clock for
 * one-way bindings; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Craigslist
{
    public class ItemPublishDateConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a non-null DateTimeOffset; anything else throws here.
            DateTimeOffset timeOffset = (DateTimeOffset)value;

            DateTime timeFromOffset = timeOffset.UtcDateTime;

            // Going through UTC keeps the instant whatever offset was stored: 10:00 +02:00 becomes
            // 08:00 UTC, shown as 3:00 AM on a device at UTC-05:00.
            return timeFromOffset.ToLocalTime().ToString("MMMM dd yyyy, h:mm tt");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
