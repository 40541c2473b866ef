namespace SetupLanbero.Main
{
    using System.Windows;
    using System.Windows.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// Splash screen when application is loading.
    /// </summary>
    public partial class SplashScreen : Window
    {
        private ContrastThemeProvider _contrastThemeProvider;
        /// <summary>
        /// The style dictionary is added first, so it sits at index 0, which OnContrastModeChanged
        /// replaces. Adding a dictionary before it would swap the wrong one.
        /// </summary>
        private const int BRUSH_DICTIONARY_INDEX = 0;

        /// <summary>
        /// Splash screen constructor
        /// </summary>
        public SplashScreen()
        {
            _contrastThemeProvider = new ContrastThemeProvider();
            InitializeComponent();
            SetDictionaries();
            ShowSplash();

            // Subscribe to the UserPreferenceChanged event
            SystemEvents.UserPreferenceChanged += OnContrastModeChanged;
        }

        private void OnContrastModeChanged(object sender, UserPreferenceChangedEventArgs e)
        {
            // Only accessibility changes reload the style dictionary. The colors dictionary at
            // index 1 is left as loaded.
            if (e.Category == UserPreferenceCategory.Accessibility)
            {
                Resources.MergedDictionaries[BRUSH_DICTIONARY_INDEX] = _contrastThemeProvider.StyleDictionary;
            }
        }

        private void SetDictionaries()
        {
            Resources.MergedDictionaries.Add(_contrastThemeProvider.StyleDictionary);
            Resources.MergedDictionaries.Add(_contrastThemeProvider.ColorsDictionary);
        }

        /// <summary>
        /// Queues the close for when the application is up and idle.
        /// </summary>
        private void ShowSplash()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new DispatcherOperationCallback(Closed_Splash), this);
        }

        /// <summary>
        /// Splashscreen closed event
        /// </summary>
        private object Closed_Splash(object splashObj)
        {
            this.Close();
            SystemEvents.UserPreferenceChanged -= OnContrastModeChanged;
            return null;
        }

    }
}
