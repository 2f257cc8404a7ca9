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
            var errors = new List<string>();
            // Pages are built on the Android stand-in's main thread, with the running app's resources.
            using (new AppRun())
            {
                AndroidStandIn.Host.Run(() =>
                {
                    // Xamarin.Forms logs a binding whose path or value does not fit as a warning.
                    var log = new List<string>();
                    var listener = new DelegateLogListener((category, message) => log.Add(category + ": " + message));
                    Log.Listeners.Add(listener);
                    try
                    {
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
                    }
                });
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
    }
}
