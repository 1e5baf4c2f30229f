/*
 * Header commands switch the body region between the events and settings views and ask the plugin
 * host to close the plugin.
 */
using AdvanceGuardCommon.Extensions;
using AdvanceGuardPlugin.Services.PluginHost;
using Prism.Commands;
using Prism.Regions;

namespace AdvanceGuardPlugin.ViewModels
{
	internal class HeaderViewModel : BaseViewModel
	{
	    private readonly IPluginHostSvc _pluginHost;

		public DelegateCommand SettingsCmd { get; }
		public DelegateCommand CloseCmd { get; }

		public HeaderViewModel(IPluginHostSvc pluginHost)
		{
		    _pluginHost = pluginHost;

            SettingsCmd = new DelegateCommand(OnSettings);
			CloseCmd = new DelegateCommand(OnClose);
		}

		private void OnSettings()
		{
			// Acts as a toggle: from the events view it opens settings, and from any other view it
			// returns to events.
			string regionName = IsEventsDisplayed ? "SettingsView" : "EventsView";
			RegionMgr.RequestNavigate("BodyRegion", regionName);
		}

		private void OnClose()
		{
			_pluginHost.RequestClose().RunAsync();
		}
	}
}
