using Prism.Regions;
using System.Windows;
using System.Windows.Controls;

namespace AdvanceGuardPlugin.Views
{
	/// <summary>
	/// Interaction logic for PrimaryView.xaml
	/// </summary>
	internal partial class PrimaryView : UserControl
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PrimaryView"/> class.
		/// </summary>
		public PrimaryView(IRegionManager regionManager)
		{
			InitializeComponent();

			// Attaches the manager so the navigation below can find HeaderRegion and BodyRegion in
			// this view.
			RegionManager.SetRegionManager(this, regionManager);
			regionManager.RequestNavigate("HeaderRegion", "HeaderView");
			// The events view is the first body, and saving settings navigates back to it.
			regionManager.RequestNavigate("BodyRegion", "EventsView");
		}

		#endregion Constructor
	}
}
