using AdvanceGuardCommon;
using AdvanceGuardCommon.Services.VxApi;
using AdvanceGuardCommon.Services.VxApi.Types;
using AdvanceGuardPlugin.Services.PluginHost;
using AdvanceGuardPlugin.Views;
using NLog;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.Configuration;
using System.Windows;
using Unity;

namespace AdvanceGuardPlugin
{
	/// <summary>
	/// Startup class that Prism WPF will use instantiate the application.
	/// </summary>
	internal class Bootstrapper : UnityBootstrapper
	{
		#region Properties - Public

		/// <summary>
		/// Determines if the shell has been run.
		/// </summary>
		public bool HasRun => Container != null;

		#endregion Properties - Public

		#region Constructor

		/// <summary>
		/// isPlugin means the code is hosted inside another application. In that case no shell
		/// window is created, and the plugin's styles are merged into the host's resources instead.
		/// </summary>
		public Bootstrapper(bool isPlugin = false)
		{
			_isPlugin = isPlugin;

			// Hooked in the constructor so that exceptions thrown during bootstrapping are logged
			// as well.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledException;
		}

		#endregion Constructor

		#region Methods - Protected Overrides

		/// <summary>
		/// Allows derived classes to modify the DI container before it is passed to the modules. Override this mehtod
		/// to all your own types to the container.
		/// </summary>
		protected override void ConfigureContainer()
		{
			// The base call runs first so that Container exists. The module manager then runs
			// before the registrations below, so the catalog's modules have loaded first.
			base.ConfigureContainer();

			//  run module loader
			Container.Resolve<IModuleManager>().Run();

			// register services
			Container.RegisterSingleton<IPluginHostSvc, PluginHostSvc>();

			// register views for navigation
			Container.RegisterTypeForNavigation<PrimaryView, ViewModels.PrimaryViewModel>("PrimaryView");
			Container.RegisterTypeForNavigation<HeaderView, ViewModels.HeaderViewModel>("HeaderView");
			Container.RegisterTypeForNavigation<EventsView, ViewModels.EventsViewModel>("EventsView");
			Container.RegisterTypeForNavigation<SettingsView, ViewModels.SettingsViewModel>("SettingsView");

			// log in to VX, the views wait for it
			Container.Resolve<IVxApiSvc>().LoginForever(GetVxInfo());
		}

		/// <summary>
		/// Configures the <see cref="Prism.Modularity.IModuleCatalog"/> used by Prism.
		/// </summary>
		protected override void ConfigureModuleCatalog()
		{
			base.ConfigureModuleCatalog();

			ModuleCatalog.AddModule(new ModuleInfo(typeof(CommonModule)));
		}

		/// <summary>
		/// Creates the shell.
		/// </summary>
		/// <returns>The shell window instance.</returns>
		protected override DependencyObject CreateShell()
		{
			// Stays null in plugin mode. Prism calls InitializeShell only when a shell was
			// returned, so plugin mode never shows a window.
			DependencyObject shell = null;

			if (_isPlugin)
			{
				LoadResources();
			}
			else
			{
				shell = Container.Resolve<MainWindow>();
			}

			return shell;
		}

		/// <summary>
		/// Initializes the shell.
		/// </summary>
		protected override void InitializeShell()
		{
			base.InitializeShell();

			Application.Current.MainWindow = (Window)Shell;
			Application.Current.MainWindow.Show();
		}

		#endregion Methods - Protected Overrides

		#region Methods - Private

		#region Methods - Handlers

		/// <summary>
		/// Catches any unhandled exceptions.
		/// </summary>
		private void CurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			if (e.ExceptionObject is Exception ex)
			{
				Log.Error(ex, $"Threw an unhandled exception! - Message - {ex.Message}");
			}
			else if (e.ExceptionObject is string s)
			{
				Log.Error($"Threw an unhandled exception! - String - {s}");
			}
			else if (e.ExceptionObject != null)
			{
				Log.Error($"Threw an unhandled exception! - Type - {e.ExceptionObject.GetType()}");
			}
			else if (sender != null)
			{
				Log.Error($"Threw an unhandled exception - Sender - {sender.GetType()}");
			}
			else
			{
				Log.Error($"Threw an unhandled exception! - No more info available.");
			}
		}

		#endregion Methods - Handlers

		/// <summary>
		/// The VX system to log in to: OpsCenter's, with its user's auth token, when hosted; else the one in App.config.
		/// </summary>
		private static VxInfo GetVxInfo()
		{
			// When hosted, the host's VX address and auth token are used, and Login prefers the
			// token. When standalone, the username and password come from App.config.
			if (Utils.PluginHost != null)
			{
				return new VxInfo { Host = Utils.PluginHost.VxHost, Port = (ushort)Utils.PluginHost.VxPort, AuthToken = Utils.PluginHost.VxAuthToken };
			}

			var settings = ConfigurationManager.AppSettings;
			// When VxPort is missing or not a number, port stays 0.
			ushort.TryParse(settings["VxPort"], out ushort port);
			return new VxInfo { Host = settings["VxHost"], Port = port, Username = settings["VxUsername"], Password = settings["VxPassword"] };
		}

		/// <summary>
		/// Load the resources manually.
		/// </summary>
		private void LoadResources()
		{
			// Failures are logged and not rethrown, so the plugin still loads, just without these
			// styles.
			try
			{
				//Pull any global styles from Phoenix
				Pelco.Phoenix.Common.Themes.ThemeHelper.ImportGlobalResourceDictionaries(Application.Current.Resources);

				//Load the local styles now.
				foreach (string resource in new[] { "/Resources/Styles.xaml", "/Resources/Images.xaml" })
				{
					ResourceDictionary re = new ResourceDictionary();
					re.Source = new Uri(resource, UriKind.Relative);
					Application.Current.Resources.MergedDictionaries.Add(re);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Threw while loading resources");
			}
		}

		#endregion Methods - Private

		#region Fields

		private static readonly Logger Log = LogManager.GetCurrentClassLogger();
		private bool _isPlugin;

		#endregion Fields
	}
}
