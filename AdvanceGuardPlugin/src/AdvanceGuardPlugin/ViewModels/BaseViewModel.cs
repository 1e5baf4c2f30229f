/*
 * Base for the plugin's view models. It captures the constructing thread's dispatcher and resolves
 * each service through the Prism service locator on every property access. GetSettings polls every
 * 20 ms until the VX login started by Bootstrapper succeeds. It then reads the settings record by
 * its fixed id and falls back to a new SettingsModel when nothing is stored. The body-region
 * properties report which view is showing, and the navigation callbacks default to no-ops that
 * reuse instances.
 */
using AdvanceGuardCommon.Services.GalvazaApi;
using AdvanceGuardCommon.Services.VxApi;
using AdvanceGuardPlugin.Models;
using AdvanceGuardPlugin.Services.PluginHost;
using AdvanceGuardPlugin.Views;
using CommonServiceLocator;
using NLog;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace AdvanceGuardPlugin.ViewModels
{
    internal class BaseViewModel : BindableBase, INavigationAware
    {
        #region Properties - Protected 

        /// <summary>
        /// Fixed key passed to VxApi.GetData to fetch the settings record.
        /// </summary>
        protected const string SettingsId = "{70F8CD07-F022-44E4-A54A-6383AB6875A2}";
        protected Dispatcher UiDispatcher { get; }

        public IGalvazaApiSvc GalvazaApi => ServiceLocator.Current.GetInstance<IGalvazaApiSvc>();
        protected IVxApiSvc VxApi => ServiceLocator.Current.GetInstance<IVxApiSvc>();
        protected IPluginHostSvc PluginHost => ServiceLocator.Current.GetInstance<IPluginHostSvc>();
        protected IEventAggregator Aggregator => ServiceLocator.Current.GetInstance<IEventAggregator>();
        protected IRegionManager RegionMgr => ServiceLocator.Current.GetInstance<IRegionManager>();
        /// <summary>
        /// First throws if the region is missing or has no active view, so these properties work
        /// only after PrimaryView has navigated BodyRegion.
        /// </summary>
        protected IRegion BodyRegion => RegionMgr.Regions.First(r => r.Name == "BodyRegion");

        protected object BodyViewType => BodyRegion.ActiveViews.First().GetType();
        protected bool IsSettingsDisplayed => BodyViewType.Equals(typeof(SettingsView));
        protected bool IsEventsDisplayed => BodyViewType.Equals(typeof(EventsView));

        #endregion Properties - Protected 

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewModel"/> class.
        /// </summary>
        public BaseViewModel()
        {
            // Records the dispatcher of whichever thread constructs the view model, for later
            // marshalling back to that thread.
            UiDispatcher = Dispatcher.CurrentDispatcher;
        }

        #endregion Constructors

        #region Properties - Public

        public SettingsModel AppSettings
        {
            get => _appSettings;
            set => SetProperty(ref _appSettings, value);
        }

        #endregion Properties - Public

        #region Methods - Protected

        protected async Task<SettingsModel> GetSettings()
        {
            // There is no timeout here, so if login never succeeds, the returned task never
            // completes.
            while (!VxApi.IsLoggedIn)
            {
                await Task.Delay(System.TimeSpan.FromMilliseconds(20));
            }

            SettingsModel settings = await VxApi.GetData<SettingsModel>(SettingsId);
            if (settings == null)
            {
                settings = new SettingsModel();
            }

            return settings;
        }

        #endregion Methods - Protected

        #region Methods - Public / INavigationAware

        /// <summary>
        /// Notifies the implementer that it has become the new navigation target.
        /// </summary>
        public virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
            //do nothing
        }

        /// <summary>
        /// Notifies the implementer the it is being replaced with some other navigation target.
        /// </summary>
        public virtual void OnNavigatedFrom(NavigationContext navigationContext)
        {
            //do nothing
        }

        /// <summary>
        /// Determines if the implementer is the appropriate navigation target.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse an existing instance of the view when navigating to
            // it again, instead of creating a new one.
            return true;
        }

        #endregion Methods - Public / INavigationAware

        #region Fields

        protected SettingsModel _appSettings;

        #endregion Fields
    }
}
