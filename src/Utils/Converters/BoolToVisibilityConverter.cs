/*
 * WPF converter between bool and Visibility whose behavior is set by the converter parameter,
 * which is parsed case-insensitively as a ConversionMode name. A missing or unrecognized parameter
 * falls back to ToCollapsed, so true shows the element and false collapses it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SetupLanbero.Utils.Converters
{
    internal class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Normal modes show the element on true and inverted modes show it on false. The Hidden
        /// variants keep the element's layout space, while the Collapsed variants remove it.
        /// </summary>
        public enum ConversionMode
        {
            ToHidden,
            ToCollapsed,
            InvertedToHidden,
            InvertedToCollapsed
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
            {
                throw new ArgumentException("Value must be Boolean.");
            }

            var boolValue = (bool)value;

            // The parameter invertedtohidden, for example, maps true to Hidden and false to
            // Visible.
            if (!Enum.TryParse(parameter?.ToString(), true, out ConversionMode mode))
            {
                mode = ConversionMode.ToCollapsed;
            }

            Visibility visibleConv;
            Visibility collapsedConv;
            switch (mode)
            {
                case ConversionMode.ToHidden:
                    visibleConv = Visibility.Visible;
                    collapsedConv = Visibility.Hidden;
                    break;
                case ConversionMode.ToCollapsed:
                    visibleConv = Visibility.Visible;
                    collapsedConv = Visibility.Collapsed;
                    break;
                case ConversionMode.InvertedToHidden:
                    visibleConv = Visibility.Hidden;
                    collapsedConv = Visibility.Visible;
                    break;
                case ConversionMode.InvertedToCollapsed:
                    visibleConv = Visibility.Collapsed;
                    collapsedConv = Visibility.Visible;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(mode));
            }

            return boolValue ? visibleConv : collapsedConv;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Visibility))
            {
                throw new ArgumentException("Value must be Visibility.");
            }

            var visibility = (Visibility)value;

            if (!Enum.TryParse(parameter?.ToString(), true, out ConversionMode mode))
            {
                mode = ConversionMode.ToCollapsed;
            }

            // Only Visible counts as shown, so Hidden and Collapsed both convert back to false
            // before any inversion, whatever the mode.
            var visible = visibility == Visibility.Visible;

            if (mode == ConversionMode.InvertedToCollapsed || mode == ConversionMode.InvertedToHidden)
            {
                visible = !visible;
            }

            return visible;
        }
    }
}
