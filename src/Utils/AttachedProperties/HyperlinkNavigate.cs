/*
 * Lets a Hyperlink or Button start a process when clicked, with Navigate as the target and
 * Arguments as optional arguments. Only a change to Navigate wires the Click handler. Both values
 * are read at click time, so later changes take effect without rewiring.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace SetupLanbero.Utils.AttachedProperties
{
    public class HyperlinkNavigate
    {
        public static string GetNavigate(DependencyObject obj)
        {
            return (string)obj.GetValue(NavigateProperty);
        }

        public static void SetNavigate(DependencyObject obj, string value)
        {
            obj.SetValue(NavigateProperty, value);
        }

        public static string GetArguments(DependencyObject obj)
        {
            return (string)obj.GetValue(ArgumentsProperty);
        }

        public static void SetArguments(DependencyObject obj, string value)
        {
            obj.SetValue(ArgumentsProperty, value);
        }

        public static readonly DependencyProperty NavigateProperty =
            DependencyProperty.RegisterAttached("Navigate", typeof(string), typeof(HyperlinkNavigate), new FrameworkPropertyMetadata("", OnDPChanged));

        /// <summary>
        /// Arguments has no change callback, so setting only Arguments never wires the click, and
        /// Navigate must be set to a value other than "".
        /// </summary>
        public static readonly DependencyProperty ArgumentsProperty =
            DependencyProperty.RegisterAttached("Arguments", typeof(string), typeof(HyperlinkNavigate), new FrameworkPropertyMetadata(""));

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
                var url = (string)s.GetValue(NavigateProperty);
                var arguments = (string)s.GetValue(ArgumentsProperty);
                // A null or empty Arguments picks the one-argument overload: Arguments "" gives
                // Process.Start(url), while "-v" gives Process.Start(url, "-v").
                if (string.IsNullOrEmpty(arguments))
                {
                    Process.Start(url);
                } else
                {
                    Process.Start(url, arguments);
                }
            }
        }
    }
}
