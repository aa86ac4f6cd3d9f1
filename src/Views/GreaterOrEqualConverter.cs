using System;
using System.Globalization;
using System.Windows.Data;

namespace FireBird_Config_Tool.Views
{
    /// <summary>
    /// Returns true when the integer value is greater than or equal to the required value (default 6).
    /// Converter parameter can override the required value.
    /// </summary>
    public class GreaterOrEqualConverter : IValueConverter
    {
        /// <summary>
        /// Returns true only for int values at or above the threshold, e.g. value 7 with no
        /// parameter gives true.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int threshold = 6;
            // A missing or non-numeric parameter keeps the default 6; "8" raises the bar to 8.
            if (parameter != null && int.TryParse(parameter.ToString(), out int parsedThreshold))
            {
                threshold = parsedThreshold;
            }

            // Null, boxed long or string values fall through to false.
            if (value is int intValue)
            {
                return intValue >= threshold;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: the binding source is never updated.
            return Binding.DoNothing;
        }
    }

}
