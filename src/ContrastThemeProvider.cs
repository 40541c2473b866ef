/*
 * Supplies WPF resource dictionaries for the application's styling, building a new dictionary on
 * each property read. ColorsDictionary always loads the packaged Colors.xaml. StyleDictionary
 * loads the default or the high-contrast brushes file, chosen from SystemParameters.HighContrast
 * at the moment of the read. A change of system contrast therefore affects only later reads, not
 * dictionaries already returned.
 */
using System;
using System.Windows;

namespace SetupLanbero
{
    /// <summary>
    /// Provides Resource dictionary with StyleColors due to current theme accessibility mode.
    /// </summary>
    public class ContrastThemeProvider
    {
        public ResourceDictionary StyleDictionary => new ResourceDictionary()
        {
            Source = this.BrushesDictionaryUri
        };

        public ResourceDictionary ColorsDictionary => new ResourceDictionary()
        {
            Source = new Uri("pack://application:,,,/SetupLanbero;component/Assets/Colors.xaml", UriKind.Absolute)
        };

        private Uri BrushesDictionaryUri
        {
            get
            {
                // The check runs on every read, so the result follows the current system setting.
                if (!SystemParameters.HighContrast)
                {
                    return new Uri("pack://application:,,,/SetupLanbero;component/Assets/BrushesDefault.xaml", UriKind.Absolute);
                }
                else
                {
                    return new Uri("pack://application:,,,/SetupLanbero;component/Assets/BrushesHighContrast.xaml", UriKind.Absolute);
                }
            }
        }
    }
}
