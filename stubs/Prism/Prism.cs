// Stand-in for Prism 7 and Prism.Unity (no registry serves them): only the members that
// AdvanceGuard calls, doing their work. The container behind IContainerRegistry is the real
// Unity container from NuGet.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Ioc;
using Unity;

namespace Prism.Mvvm
{
    /// <summary>
    /// Base for models and view models that tell bindings when a property changes.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }
}

namespace Prism.Unity.Ioc
{
    /// <summary>
    /// Prism's container registry and provider over a Unity container.
    /// </summary>
    public class UnityContainerExtension : IContainerExtension
    {
        public IUnityContainer Instance { get; }

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Instance.RegisterSingleton<TFrom, TTo>();
            return this;
        }

        public object Resolve(Type type) => Instance.Resolve(type);
    }
}
