/*
 * Exposes the application as a Phoenix host plugin shown as an overlay. The constructor stores the
 * host in Utils.PluginHost and creates a bootstrapper in plugin mode, which loads resources
 * instead of creating a window. When the host first calls CreateControl, the bootstrapper runs: it
 * registers services and views and starts the VX login. Each call then resolves a PrimaryView from
 * the service locator. Name, description and version are read from the assembly's attributes.
 */
using AdvanceGuardPlugin.Views;
using NLog;
using Pelco.Phoenix.Common.Themes;
using Pelco.Phoenix.PluginHostInterfaces;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace AdvanceGuardPlugin
{
	internal class Plugin : PluginBase
	{
		#region Properties - Returned on the Plugin provider.

		public override string Version => Utils.CurrentAssembly().GetName().Version.ToString();

		public override bool IsOverlay => true;

		public override string PluginID => "63177765-788B-45B3-8D02-F81C89CF2CC8";

		/// <summary>
		/// FirstOrDefault yields null when the attribute is absent, so reading Title needs the
		/// assembly to carry an AssemblyTitle attribute.
		/// </summary>
		public override string Name =>
			Utils.CurrentAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyTitleAttribute), false).OfType<System.Reflection.AssemblyTitleAttribute>().FirstOrDefault().Title;

		public override string Description =>
			Utils.CurrentAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyDescriptionAttribute), false).OfType<System.Reflection.AssemblyDescriptionAttribute>().FirstOrDefault().Description;

		#endregion Properties - Returned on the Plugin provider.

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Plugin"/> class.
		/// </summary>
		public Plugin(IHost host)
		{
			Utils.PluginHost = host;
			_bootstrapper = new Bootstrapper(isPlugin: true);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Run the bootstrapper if necessary.
		/// </summary>
		private void RunBootstrapper()
		{
			// HasRun turns true once Run has created the container, so later CreateControl calls
			// skip a second bootstrap.
			if (!_bootstrapper.HasRun)
			{
				_bootstrapper.Run();
			}
		}

		public override string GetPluginKey()
		{
			return "<PLUGIN_KEY>";
		}

		/// <summary>
		/// Returns a user control for the plug-in overlay to display.
		/// </summary>
		public override FrameworkElement CreateControl()
		{
			Log.Debug("Starting");
			RunBootstrapper();
			return CommonServiceLocator.ServiceLocator.Current.GetInstance<PrimaryView>();
		}

		public override void Shutdown()
		{
			Log.Debug("Stopping");
			// Closing goes through the host stored by the constructor.
			Utils.PluginHost.RequestClose();
		}

		#endregion Methods

		#region Variables

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		#endregion Variables

		private Bootstrapper _bootstrapper;
	}
}
