using System.Windows.Controls;

namespace AdvanceGuardPlugin.Views
{
	/// <summary>
	/// Interaction logic for HeaderView.xaml
	/// </summary>
	internal partial class HeaderView : UserControl
	{
		public HeaderView()
		{
			InitializeComponent();
		}
	}
}
