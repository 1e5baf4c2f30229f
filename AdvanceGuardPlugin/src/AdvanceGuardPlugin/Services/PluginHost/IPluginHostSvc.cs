using System;
using System.Threading.Tasks;

namespace AdvanceGuardPlugin.Services.PluginHost
{
	/// <summary>
	/// What the plug-in asks of its host: OpsCenter when hosted, the main window when standalone.
	/// </summary>
	internal interface IPluginHostSvc
	{
		/// <summary>
		/// Shows the data source live, or recorded from the given time.
		/// </summary>
		Task LaunchCamera(string dataSourceId, DateTime? time);

		/// <summary>
		/// Closes the plug-in.
		/// </summary>
		Task RequestClose();
	}
}
