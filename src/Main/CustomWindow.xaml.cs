/*
 * Supplies the code-behind event handlers for a resource dictionary that defines custom window
 * chrome: minimize, maximize/restore and drag-to-move. Each handler finds its target window
 * through the DataContext of the element that raised the event, so the template must bind that
 * DataContext to the owning Window. When it is not a Window, the handler does nothing.
 */
namespace SetupLanbero.Main
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Custom Window
    /// </summary>
    public partial class CustomWindow : ResourceDictionary
    {
        /// <inheritdoc/>
        public CustomWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Minimize_Click
        /// </summary>
        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is Window window)
            {
                window.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Maximize and restore on click event
        /// </summary>
        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button && button.DataContext is Window window)
            {
                // Only Normal and Maximized are handled, so a Minimized window is left unchanged.
                // Besides changing the state, the handler gives the button's ContentControl the
                // template for the opposite action, so a maximized window shows the restore glyph.
                switch (window.WindowState)
                {
                    case WindowState.Normal:
                        window.WindowState = WindowState.Maximized;
                        if (button.Content is ContentControl maximizeContent)
                        {
                            // TryFindResource returns null when the key is absent, which leaves
                            // the content with no template.
                            maximizeContent.Template = Application.Current.TryFindResource("RestoreButtonContent") as ControlTemplate;
                        }
                        break;
                    case WindowState.Maximized:
                        window.WindowState = WindowState.Normal;
                        if (button.Content is ContentControl restoreContent)
                        {
                            restoreContent.Template = Application.Current.TryFindResource("MaximizeButtonContent") as ControlTemplate;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Drag and move window
        /// </summary>
        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is FrameworkElement frameworkElement && frameworkElement.DataContext is Window window)
            {
                window.DragMove();
            }
        }
    }
}
