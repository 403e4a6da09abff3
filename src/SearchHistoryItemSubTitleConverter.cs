/*
 * Builds a one-line subtitle for a search history entry from its query and price limits, for
 * one-way bindings only; any other value gives an empty string.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Craigslist
{
    public class SearchHistoryItemSubTitleConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SearchHistoryItem item = value as SearchHistoryItem;
            string output = string.Empty;

            if (item != null)
            {
                AddSubTitleValue(ref output, item.Query, "'{0}'");
                AddSubTitleValue(ref output, item.MinPrice, "Min={0}");
                AddSubTitleValue(ref output, item.MaxPrice, "Max={0}");
            }

            return output;
        }

        /// <summary>
        /// Appends the formatted value, with a comma separator unless s is still empty; null or
        /// empty values are skipped. For example, query bike, no minimum and maximum 200 give
        /// 'bike', Max=200.
        /// </summary>
        private static void AddSubTitleValue(ref string s, string value, string format)
        {
            if (!string.IsNullOrEmpty(value))
            {
                s = s + string.Format("{0}{1}", string.IsNullOrEmpty(s) ? string.Empty : ", ", string.Format(format, value));
            }
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
