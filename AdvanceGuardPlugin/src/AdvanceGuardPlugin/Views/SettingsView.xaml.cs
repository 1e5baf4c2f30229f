using System.Windows.Controls;

namespace AdvanceGuardPlugin.Views
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	internal partial class SettingsView : UserControl
	{
		public SettingsView()
		{
			InitializeComponent();
		}
	}
}
