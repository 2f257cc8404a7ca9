// Stands in for Prism.Ioc.IContainerRegistry of Prism.Core and its Unity implementation in Prism.Unity.Forms
// (not served here): the registrations DalsaVia's App and platform initializer make.
using System;
using Prism.Navigation;
using Unity;
using Unity.Lifetime;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom;

        IContainerRegistry RegisterInstance<T>(T instance);

        /// <summary>
        /// Registers a page under a navigation key (default: the page's type name) without view model.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page;

        /// <summary>
        /// Registers a page under a navigation key (default: the page's type name); the view model is
        /// resolved from the container and set as the page's BindingContext.
        /// </summary>
        IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class;
    }

    public static class ContainerRegistryExtensions
    {
        /// <summary>
        /// The Unity container behind the registry.
        /// </summary>
        public static IUnityContainer GetContainer(this IContainerRegistry containerRegistry)
        {
            return ((UnityContainerRegistry)containerRegistry).Container;
        }
    }

    internal sealed class UnityContainerRegistry : IContainerRegistry
    {
        public UnityContainerRegistry(IUnityContainer container)
        {
            Container = container;
        }

        public IUnityContainer Container { get; }

        public NavigationRegistry Navigation { get; } = new NavigationRegistry();

        public IContainerRegistry Register<TFrom, TTo>() where TTo : TFrom
        {
            Container.RegisterType<TFrom, TTo>();
            return this;
        }

        public IContainerRegistry RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            Container.RegisterType<TFrom, TTo>(new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry RegisterInstance<T>(T instance)
        {
            Container.RegisterInstance(instance);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView>(string name = null) where TView : Page
        {
            Navigation.Register(name ?? typeof(TView).Name, typeof(TView), null);
            return this;
        }

        public IContainerRegistry RegisterForNavigation<TView, TViewModel>(string name = null) where TView : Page where TViewModel : class
        {
            Navigation.Register(name ?? typeof(TView).Name, typeof(TView), typeof(TViewModel));
            return this;
        }
    }
}
