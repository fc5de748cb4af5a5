/*
 * Binding converter that substitutes a placeholder for an empty string and passes values back
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace MelsaZa
{
    public class SearchStringConverter : IValueConverter
    {
        /// <summary>
        /// Casts value to string, so a non-string value throws. Null or empty gives the same
        /// placeholder text as CustomSearch.SearchTextNull.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!string.IsNullOrEmpty((string)value))
                return value;
            return "Quick Search...";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
