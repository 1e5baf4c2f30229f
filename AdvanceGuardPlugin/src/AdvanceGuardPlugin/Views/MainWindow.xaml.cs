using System.Windows;

namespace AdvanceGuardPlugin.Views
{
	/// <summary>
	/// The standalone window: holds the PrimaryView.
	/// </summary>
	internal partial class MainWindow : Window
	{
		public MainWindow(PrimaryView primaryView)
		{
			InitializeComponent();
			// Replaces any content set in the XAML with the injected view.
			Content = primaryView;
		}
	}
}
