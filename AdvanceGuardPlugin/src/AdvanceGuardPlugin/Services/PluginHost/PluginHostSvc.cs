using NLog;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace AdvanceGuardPlugin.Services.PluginHost
{
	/// <summary>
	/// Passes the plug-in's requests to OpsCenter when hosted, or to the main window when standalone.
	/// </summary>
	internal class PluginHostSvc : IPluginHostSvc
	{
		#region Methods

		/// <inheritdoc />
		public Task LaunchCamera(string dataSourceId, DateTime? time)
		{
			// No host means standalone: there is no OpsCenter to show video, so the request is
			// only logged.
			if (Utils.PluginHost == null)
			{
				Log.Warn("Unable to LaunchCamera, standalone there is no OpsCenter to show video");
			}
			else
			{
				Utils.PluginHost.DisplayDataSource(dataSourceId, time);
			}
			// Both paths finish synchronously.
			return Task.CompletedTask;
		}

		/// <inheritdoc />
		public Task RequestClose()
		{
			if (Utils.PluginHost == null)
			{
				// Standalone, closing the main window ends the plug-in; the null check covers a
				// missing window.
				Application.Current.MainWindow?.Close();
			}
			else
			{
				Utils.PluginHost.RequestClose();
			}
			return Task.CompletedTask;
		}

		#endregion Methods

		#region Fields

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();

		#endregion Fields
	}
}
