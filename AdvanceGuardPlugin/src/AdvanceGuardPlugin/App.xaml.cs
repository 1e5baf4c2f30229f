/*
 * Starts the standalone application. On startup it merges the Phoenix global theme dictionaries,
 * then the local Styles and Images dictionaries, into the application resources. Only after that
 * does it run the Prism bootstrapper, so the main window it resolves can find those styles.
 */
using NLog;
using Prism.Unity;
using System;
using System.Windows;

namespace AdvanceGuardPlugin
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            //Pull any global styles from Phoenix
            Pelco.Phoenix.Common.Themes.ThemeHelper.ImportGlobalResourceDictionaries(Current.Resources);

            //Load local styles manually.
            foreach (string resource in new[] { "/Resources/Styles.xaml", "/Resources/Images.xaml" })
            {
                ResourceDictionary re = new ResourceDictionary();
                re.Source = new Uri(resource, UriKind.Relative);
                Current.Resources.MergedDictionaries.Add(re);
            }

            //Start the shell.
            new Bootstrapper().Run();
            // Written only after Run returns, so it follows creation and display of the shell
            // window.
            Log.Debug("Started");
        }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
    }
}
