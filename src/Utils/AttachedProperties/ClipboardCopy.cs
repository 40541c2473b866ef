/*
 * Gives a Hyperlink or Button a Source text that is copied to the clipboard when the element is
 * clicked. The handler reads Source when the click happens, so later changes apply without
 * rewiring. Other element types accept the property but get no handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SetupLanbero.Utils.AttachedProperties
{
    public class ClipboardCopy
    {
        public static string GetSource(DependencyObject obj)
        {
            return (string)obj.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject obj, string value)
        {
            obj.SetValue(SourceProperty, value);
        }

        /// <summary>
        /// The callback runs only when the value changes, so setting the default "" leaves the
        /// element unwired.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(string), typeof(ClipboardCopy), new FrameworkPropertyMetadata("", OnDPChanged));

        private static void OnDPChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Removed first, so a value that changes again leaves one handler.
            if (d is Hyperlink hyperlink)
            {
                hyperlink.Click -= Hyperlink_Click;
                hyperlink.Click += Hyperlink_Click;
            }
            else if (d is Button button)
            {
                button.Click -= Hyperlink_Click;
                button.Click += Hyperlink_Click;
            }
        }
        
        private static void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if (sender is DependencyObject s)
            {
                // Clipboard.SetText throws on null, so a Source set to null fails at click time.
                Clipboard.SetText((string)s.GetValue(SourceProperty));
            }
        }
    }
}
