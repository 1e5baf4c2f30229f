// Stand-in for Prism 7's WPF parts and Prism.Unity (no registry serves them): commands, events,
// regions and navigation, view-model wiring, modules and the Unity bootstrapper, with only the
// members that AdvanceGuardPlugin calls, doing their work.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using CommonServiceLocator;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Regions;
using Prism.Unity.Ioc;
using Unity;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Commands
{
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public DelegateCommand(Action<T> execute)
        {
            _execute = execute;
        }

        /// <summary>
        /// In this stub, handlers added here are thrown away, so CanExecuteChanged never reaches
        /// anyone. Prism's DelegateCommand keeps them and raises the event from
        /// RaiseCanExecuteChanged.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute((T)parameter);
    }

    public class DelegateCommand : DelegateCommand<object>
    {
        public DelegateCommand(Action execute) : base(parameter => execute())
        {
        }
    }
}

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly ConcurrentDictionary<Type, object> _events = new ConcurrentDictionary<Type, object>();

        public TEvent GetEvent<TEvent>() where TEvent : new() => (TEvent)_events.GetOrAdd(typeof(TEvent), type => new TEvent());
    }

    public class PubSubEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            // In this stub, subscribers are held by strong reference, run on the publishing thread
            // and cannot unsubscribe. Prism's Subscribe(Action) keeps only a weak reference by
            // default and returns a token for unsubscribing.
            lock (_subscribers) _subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] subscribers;
            lock (_subscribers) subscribers = _subscribers.ToArray();
            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }
}

namespace Prism.Mvvm
{
    /// <summary>
    /// Sets a view's DataContext to its view model, as registered for navigation, when the view's
    /// XAML sets AutoWireViewModel.
    /// </summary>
    public static class ViewModelLocator
    {
        private static readonly ConcurrentDictionary<Type, Type> ViewModels = new ConcurrentDictionary<Type, Type>();

        public static readonly DependencyProperty AutoWireViewModelProperty = DependencyProperty.RegisterAttached(
            "AutoWireViewModel", typeof(bool), typeof(ViewModelLocator), new PropertyMetadata(false, AutoWireViewModelChanged));

        internal static Func<Type, object> Factory { get; set; } = Activator.CreateInstance;

        public static bool GetAutoWireViewModel(DependencyObject view) => (bool)view.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(DependencyObject view, bool value) => view.SetValue(AutoWireViewModelProperty, value);

        internal static void Register<TView, TViewModel>() => ViewModels[typeof(TView)] = typeof(TViewModel);

        private static void AutoWireViewModelChanged(DependencyObject view, DependencyPropertyChangedEventArgs e)
        {
            // In this stub, only views mapped through Register get a view model. Prism's locator
            // also finds one by naming convention.
            if ((bool)e.NewValue && view is FrameworkElement element && ViewModels.TryGetValue(view.GetType(), out var viewModel))
            {
                element.DataContext = Factory(viewModel);
            }
        }
    }
}

namespace Prism.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public class NavigationParameters : Dictionary<string, object>
    {
        public T GetValue<T>(string key) => (T)this[key];
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters;
        }

        public NavigationParameters Parameters { get; }
    }

    public interface IRegion
    {
        string Name { get; }

        IEnumerable<object> ActiveViews { get; }
    }

    public interface IRegionManager
    {
        IEnumerable<IRegion> Regions { get; }

        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null);
    }

    /// <summary>
    /// A region shown by a ContentControl: one active view, the views it had kept for reuse.
    /// </summary>
    internal class Region : IRegion
    {
        private readonly ContentControl _host;
        private readonly List<KeyValuePair<string, object>> _views = new List<KeyValuePair<string, object>>();

        public Region(string name, ContentControl host)
        {
            Name = name;
            _host = host;
        }

        public string Name { get; }

        public IEnumerable<object> ActiveViews => _host.Content == null ? Enumerable.Empty<object>() : new[] { _host.Content };

        /// <summary>
        /// Shows the view registered under that name: a kept one that accepts the navigation, else a new one.
        /// </summary>
        public void Navigate(string source, NavigationContext context)
        {
            var view = _views.FirstOrDefault(v => v.Key == source && (Aware(v.Value)?.IsNavigationTarget(context) ?? true)).Value;
            if (view == null)
            {
                view = ServiceLocator.Current.GetInstance<object>(source);
                _views.Add(new KeyValuePair<string, object>(source, view));
            }
            if (_host.Content != null)
            {
                Aware(_host.Content)?.OnNavigatedFrom(context);
            }
            _host.Content = view;
            Aware(view)?.OnNavigatedTo(context);
        }

        private static INavigationAware Aware(object view) => view as INavigationAware ?? (view as FrameworkElement)?.DataContext as INavigationAware;
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager));

        private readonly ConcurrentDictionary<string, Region> _regions = new ConcurrentDictionary<string, Region>();

        public static string GetRegionName(DependencyObject host) => (string)host.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject host, string value) => host.SetValue(RegionNameProperty, value);

        /// <summary>
        /// Gives the view's regions, the ContentControls of its logical tree that name one, to the manager.
        /// </summary>
        public static void SetRegionManager(DependencyObject view, IRegionManager regionManager)
        {
            // In this stub, regions are found once, only among ContentControls already in the
            // logical tree. Prism only sets an attached property and builds regions through
            // adapters (also for ItemsControl and Selector hosts) as controls load.
            if (view is ContentControl host && GetRegionName(host) is string name)
            {
                ((RegionManager)regionManager)._regions[name] = new Region(name, host);
            }
            foreach (var child in LogicalTreeHelper.GetChildren(view).OfType<DependencyObject>())
            {
                SetRegionManager(child, regionManager);
            }
        }

        public IEnumerable<IRegion> Regions => _regions.Values;

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null)
        {
            // An unknown region name throws KeyNotFoundException here. Prism's RegionManager
            // instead reports a failed NavigationResult to the callback.
            _regions[regionName].Navigate(source, new NavigationContext(navigationParameters ?? new NavigationParameters()));
        }
    }
}

namespace Prism.Modularity
{
    public class ModuleInfo
    {
        public ModuleInfo(Type moduleType)
        {
            ModuleType = moduleType;
        }

        public Type ModuleType { get; }

        internal bool IsInitialized { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }

        IModuleCatalog AddModule(ModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<ModuleInfo> _modules = new List<ModuleInfo>();

        public IEnumerable<ModuleInfo> Modules => _modules;

        public IModuleCatalog AddModule(ModuleInfo moduleInfo)
        {
            _modules.Add(moduleInfo);
            return this;
        }
    }

    public interface IModuleManager
    {
        void Run();
    }

    /// <summary>
    /// Initialises each module of the catalog once: its types registered, then its OnInitialized.
    /// </summary>
    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _catalog;
        private readonly IContainerExtension _container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            _catalog = catalog;
            _container = container;
        }

        public void Run()
        {
            foreach (var moduleInfo in _catalog.Modules.Where(m => !m.IsInitialized))
            {
                var module = (IModule)_container.Resolve(moduleInfo.ModuleType);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
                moduleInfo.IsInitialized = true;
            }
        }
    }
}

namespace Prism.Unity
{
    /// <summary>
    /// Starts a Prism application on a Unity container.
    /// </summary>
    public abstract class UnityBootstrapper
    {
        protected IUnityContainer Container { get; private set; }

        protected DependencyObject Shell { get; private set; }

        protected IModuleCatalog ModuleCatalog { get; private set; }

        public void Run()
        {
            ModuleCatalog = new ModuleCatalog();
            ConfigureModuleCatalog();
            Container = new UnityContainer();
            ConfigureContainer();
            var locator = new UnityServiceLocatorAdapter(Container);
            ServiceLocator.SetLocatorProvider(() => locator);
            Shell = CreateShell();
            // In this stub, the region manager is not attached to the shell before
            // InitializeShell, so a subclass must call RegionManager.SetRegionManager itself.
            // Prism's UnityBootstrapper does this attachment on its own.
            if (Shell != null)
            {
                InitializeShell();
            }
            Container.Resolve<IModuleManager>().Run();
        }

        protected virtual void ConfigureModuleCatalog()
        {
        }

        /// <summary>
        /// Registers Prism's services in the container.
        /// </summary>
        protected virtual void ConfigureContainer()
        {
            Container.RegisterInstance<IContainerExtension>(new UnityContainerExtension(Container));
            Container.RegisterInstance(ModuleCatalog);
            Container.RegisterSingleton<IModuleManager, ModuleManager>();
            Container.RegisterSingleton<IEventAggregator, EventAggregator>();
            Container.RegisterSingleton<IRegionManager, RegionManager>();
            ViewModelLocator.Factory = type => Container.Resolve(type);
        }

        protected abstract DependencyObject CreateShell();

        protected virtual void InitializeShell()
        {
        }
    }

    public static class UnityExtensions
    {
        /// <summary>
        /// Registers the view under that name for navigation, and its view model for wiring.
        /// </summary>
        public static IUnityContainer RegisterTypeForNavigation<TView, TViewModel>(this IUnityContainer container, string name)
        {
            ViewModelLocator.Register<TView, TViewModel>();
            return container.RegisterType<object, TView>(name);
        }
    }

    internal class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocatorAdapter(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key) => _container.Resolve(serviceType, key);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }
}
