/*
 * Code-behind for the main view: it registers dependency properties that XAML bindings and styles
 * can set for the close dialog, the close button and a loading panel, and matches text direction
 * to the current UI culture.
 */
namespace SetupLanbero.Main
{
	using System.Globalization;
	using System.Windows;

	public partial class MainView
	{
		/// <summary>
		/// The close dialog starts closed, since this property defaults to false.
		/// </summary>
		public static readonly DependencyProperty IsCloseDialogOpenProperty =
			DependencyProperty.Register("IsCloseDialogOpen", typeof(bool), typeof(MainView), new PropertyMetadata(false));

		public static readonly DependencyProperty CloseDialogContentProperty =
			DependencyProperty.Register("CloseDialogContent", typeof(object), typeof(MainView), new PropertyMetadata());

		public static readonly DependencyProperty IsCloseButtonEnabledProperty =
			DependencyProperty.Register("IsCloseButtonEnabled", typeof(object), typeof(MainView), new PropertyMetadata(true));

		/// <summary>
		/// Defaults to true, so the loading panel starts open until something sets it to false.
		/// </summary>
		public static readonly DependencyProperty IsLoadingPanelOpenedProperty =
			DependencyProperty.Register("IsLoadingPanelOpened", typeof(bool), typeof(MainView), new PropertyMetadata(true));

		public MainView()
		{
			this.InitializeComponent();

			// Set after InitializeComponent, so it overrides any FlowDirection given in the XAML;
			// a right-to-left UI culture such as Arabic lays the whole view out right to left.
			this.FlowDirection = CultureInfo.CurrentUICulture.TextInfo.IsRightToLeft ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
		}

		public bool IsCloseDialogOpen
		{
			get { return (bool)this.GetValue(IsCloseDialogOpenProperty); }
			set { this.SetValue(IsCloseDialogOpenProperty, value); }
		}

		public object CloseDialogContent
		{
			get { return this.GetValue(CloseDialogContentProperty); }
			set { this.SetValue(CloseDialogContentProperty, value); }
		}

		public bool IsCloseButtonEnabled
		{
			get { return (bool)this.GetValue(IsCloseButtonEnabledProperty); }
			set { this.SetValue(IsCloseButtonEnabledProperty, value); }
		}

		public bool IsLoadingPanelOpened
		{
			get { return (bool)this.GetValue(IsLoadingPanelOpenedProperty); }
			set { this.SetValue(IsLoadingPanelOpenedProperty, value); }
		}
	}
}
