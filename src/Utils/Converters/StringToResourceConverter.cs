/*
 * One-way converter that uses a bound string as a key into the localized Resources and returns the
 * text found there, which is null for an unknown key. Non-string values throw, and ConvertBack is
 * not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Localization.Languages;

namespace SetupLanbero.Utils.Converters
{
    internal class StringToResourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string id)
            {
                return Resources.ResourceManager.GetString(id);
            }

            throw new ArgumentException("Value must be string.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
