using Prism.Commands;
using Prism.Regions;

namespace AdvanceGuardPlugin.ViewModels
{
	/// <summary>
	/// Shows the stored settings and saves them to VX, then goes back to the alarm list with them.
	/// </summary>
	internal class SettingsViewModel : BaseViewModel
	{
		#region Properties

		public DelegateCommand SaveCmd { get; }

		#endregion Properties

		#region Constructor

		public SettingsViewModel()
		{
			SaveCmd = new DelegateCommand(OnSave);
		}

		#endregion Constructor

		#region Methods

		public override async void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			// Read from VX on every visit, so edits left unsaved on an earlier visit are dropped.
			AppSettings = await GetSettings();
		}

		private async void OnSave()
		{
			await VxApi.SaveData(SettingsId, AppSettings);
			// Runs only after SaveData finishes. The passed settings make the events view use them
			// and restart the Galvaza connection instead of reading VX.
			RegionMgr.RequestNavigate("BodyRegion", "EventsView", new NavigationParameters { { "SettingsModel", AppSettings } });
		}

		#endregion Methods
	}
}
