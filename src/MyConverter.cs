/*
 * WPF binding converter that returns a double source value divided by three; converting back is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FireBird_Config_Tool
{
    public class MyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double passes this cast.
            return ((double)value)/3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
