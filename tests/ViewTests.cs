using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DalsaVia.ViewModels.Common;
using Prism.Ioc;
using Prism.Services;
using Unity;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xunit;

namespace DalsaVia.Tests
{
    public class ViewTests
    {
        [Fact]
        public void EveryNavigationKeyBuildsItsPageWithItsViewModelWithoutBindingErrors()
        {
            // Xamarin.Forms keeps the platform in statics: this test brings its own and puts back what it found.
            IPlatformServices platform = null;
            try { platform = Device.PlatformServices; } catch (InvalidOperationException) { }
            Application application = Application.Current;
            // Xamarin.Forms finds its XAML resource loader among the assemblies loaded when it first looks.
            _ = typeof(Xamarin.Forms.Xaml.Extensions).Assembly;
            Device.PlatformServices = new HeadlessPlatform();
            if (DependencyService.Get<ISystemResourcesProvider>() == null)
                DependencyService.Register<ISystemResourcesProvider, HeadlessPlatform>();
            // Xamarin.Forms logs a binding whose path or value does not fit as a warning.
            var log = new List<string>();
            var listener = new DelegateLogListener((category, message) => log.Add(category + ": " + message));
            Log.Listeners.Add(listener);
            var errors = new List<string>();
            try
            {
                // The application's resources, merged as App.xaml merges them.
                var styles = new ResourceDictionary();
                styles.SetAndLoadSource(new Uri("Resources/Styles.xaml", UriKind.Relative), "src/Resources/Styles.xaml", typeof(App).Assembly, null);
                new Application().Resources.MergedDictionaries.Add(styles);

                // The keys, pages and view models that App registers, read from the Prism stand-in's registry.
                var container = new UnityContainer();
                container.RegisterInstance(Stub.For<IDependencyService>());
                var registry = (IContainerRegistry)Activator.CreateInstance(typeof(IContainerRegistry).Assembly.GetType("Prism.Ioc.UnityContainerRegistry"), container);
                typeof(App).GetMethod("RegisterTypes", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(RuntimeHelpers.GetUninitializedObject(typeof(App)), new object[] { registry });
                object navigation = registry.GetType().GetProperty("Navigation").GetValue(registry);
                var pages = (IDictionary)navigation.GetType().GetField("_pages", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(navigation);

                foreach (DictionaryEntry entry in pages)
                {
                    var types = (ITuple)entry.Value;
                    log.Clear();
                    var page = (Page)Activator.CreateInstance((Type)types[0]);
                    if (types[1] is Type viewModelType)
                    {
                        // A real view model on services that answer with empty values.
                        var viewModel = (PageViewModelBase)Activator.CreateInstance(viewModelType, viewModelType.GetConstructors().Single().GetParameters().Select(p => Stub.For(p.ParameterType)).ToArray());
                        page.BindingContext = viewModel;
                        // The header of the page template shows the view model's title.
                        Assert.Contains(Tree(page).OfType<Label>(), l => l.Text == viewModel.Title);
                    }
                    errors.AddRange(log.Select(m => entry.Key + ": " + m));
                }
            }
            finally
            {
                Log.Listeners.Remove(listener);
                Device.PlatformServices = platform;
                Application.Current = application;
            }
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        private static IEnumerable<Element> Tree(Element element) => new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Tree));

        /// <summary>
        /// A service that answers every call with an empty value: no data, false, zero, completed tasks, and
        /// for strings an address, since the WLAN page parses the configured server address.
        /// </summary>
        public class Stub : DispatchProxy
        {
            public static T For<T>() => (T)For(typeof(T));

            public static object For(Type type) => Create(type, typeof(Stub));

            protected override object Invoke(MethodInfo method, object[] args) => Value(method.ReturnType);

            private static object Value(Type type) =>
                type == typeof(void) ? null :
                type == typeof(string) ? "http://localhost/" :
                type.IsInterface ? For(type) :
                type == typeof(Task) ? Task.CompletedTask :
                type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>) ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new[] { Value(type.GetGenericArguments()[0]) }) :
                type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Just enough platform for Xamarin.Forms to build pages without showing them: work runs at once and
        /// animations end at once.
        /// </summary>
        public class HeadlessPlatform : IPlatformServices, ISystemResourcesProvider
        {
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => "Headless";
            public void BeginInvokeOnMainThread(Action action) => action();
            public Ticker CreateTicker() => new NoAnimationTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => input;
            public string GetMD5Hash(string input) => input;
            public Color GetNamedColor(string name) => Color.Default;
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
            public Task<System.IO.Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => throw new NotSupportedException();
            public void QuitApplication() { }
            public void StartTimer(TimeSpan interval, Func<bool> callback) { }
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();

            private class NoAnimationTicker : Ticker
            {
                public override bool SystemEnabled => false;
                protected override void EnableTimer() { }
                protected override void DisableTimer() { }
            }
        }
    }
}
