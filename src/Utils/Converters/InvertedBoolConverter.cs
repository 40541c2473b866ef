/*
 * Negates a bool in both directions, so it can back a two-way binding; any other value, null
 * included, throws ArgumentException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace SetupLanbero.Utils.Converters
{
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool v)
            {                
                return !v;
            }

            throw new ArgumentException("Value must be Boolean.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool v)
            {
                return !v;
            }

            throw new ArgumentException("Value must be Boolean.");
        }
    }
}
