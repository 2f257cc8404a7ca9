// Stands in for Prism.Forms' page navigation service (not served here): navigates with Xamarin.Forms'
// own NavigationPage and Application.MainPage, and wires each page to its view model from Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Unity;
using Unity.Resolution;
using Xamarin.Forms;

namespace Prism.Navigation
{
    /// <summary>
    /// One instance per page (given to that page's view model), plus one for the application (no
    /// page: it acts on the current page). Failures come back as a result, never thrown.
    /// </summary>
    internal sealed class PageNavigationService : INavigationService
    {
        private readonly IUnityContainer _container;

        private readonly NavigationRegistry _registry;

        private readonly Application _application;

        private readonly Page _page;

        public PageNavigationService(IUnityContainer container, NavigationRegistry registry, Application application, Page page)
        {
            _container = container;
            _registry = registry;
            _application = application;
            _page = page;
        }

        public Task<INavigationResult> NavigateAsync(string name)
        {
            return NavigateAsync(name, null);
        }

        public Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            return Run(() => Navigate(name, parameters));
        }

        public Task<INavigationResult> GoBackAsync()
        {
            return Run(() => GoBack(false));
        }

        public Task<INavigationResult> GoBackToRootAsync()
        {
            return Run(() => GoBack(true));
        }

        internal string GetUriPath()
        {
            var page = BasePage();
            if (page == null)
            {
                return null;
            }
            var navigationPage = FindNavigationPage(page);
            if (navigationPage == null)
            {
                return page == _application.MainPage ? "/" + _registry.KeyOf(page) : null;
            }
            var stack = navigationPage.Navigation.NavigationStack.ToList();
            int index = stack.IndexOf(page);
            if (index < 0 || navigationPage != _application.MainPage)
            {
                return null;
            }
            return "/" + string.Join("/", new[] { navigationPage }.Concat(stack.Take(index + 1)).Select(_registry.KeyOf));
        }

        private static async Task<INavigationResult> Run(Func<Task> navigation)
        {
            try
            {
                await navigation();
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Success = false, Exception = e };
            }
        }

        private async Task Navigate(string name, INavigationParameters parameters)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("No page to navigate to.", nameof(name));
            }
            var segments = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            int back = segments.TakeWhile(s => s == "..").Count();
            segments.RemoveRange(0, back);
            if (segments.Count == 0)
            {
                throw new ArgumentException($"'{name}' names no page to navigate to.", nameof(name));
            }
            // With no NavigationPage above the base page, this stub always replaces the main page,
            // where Prism would instead show the pages modally on the current one.
            var navigationPage = FindNavigationPage(BasePage());
            // A path that starts with a NavigationPage, or has no NavigationPage to push onto,
            // makes a new main page.
            if (name.StartsWith("/") || navigationPage == null || IsNavigationPage(segments[0]))
            {
                await SetMainPage(segments, parameters);
            }
            else
            {
                await Push(navigationPage, back, segments, parameters);
            }
        }

        private async Task SetMainPage(List<string> segments, INavigationParameters parameters)
        {
            var oldRoot = _application.MainPage;
            var leaving = CurrentPage(oldRoot);
            var created = new List<(Page Page, INavigationParameters Parameters)>();
            var root = CreatePage(segments[0], parameters, created);
            foreach (var segment in segments.Skip(1))
            {
                if (!(root is NavigationPage navigationPage))
                {
                    // Prism would show the pages after a page that is no NavigationPage modally;
                    // this stub fails the whole navigation here instead.
                    throw new NotSupportedException($"'{segments[0]}' is no NavigationPage, so '{segment}' cannot be pushed on it.");
                }
                await navigationPage.PushAsync(CreatePage(segment, parameters, created));
            }
            _application.MainPage = root;
            Arrived(leaving, created);
            Destroy(PagesOf(oldRoot));
        }

        /// <summary>
        /// Pushes the pages of the segments, then removes the <paramref name="back"/> pages that were on
        /// top before ("../X" replaces the current page by X without showing the one below).
        /// </summary>
        private async Task Push(NavigationPage navigationPage, int back, List<string> segments, INavigationParameters parameters)
        {
            var leaving = CheckCurrent(navigationPage);
            var stack = navigationPage.Navigation.NavigationStack.ToList();
            if (back > stack.Count)
            {
                throw new InvalidOperationException($"Cannot go back {back} pages from a stack of {stack.Count}.");
            }
            var removed = stack.Skip(stack.Count - back).ToList();
            var created = new List<(Page Page, INavigationParameters Parameters)>();
            foreach (var segment in segments)
            {
                var page = CreatePage(segment, parameters, created);
                if (page is NavigationPage)
                {
                    // Prism also accepts a NavigationPage later in a path and shows it modally;
                    // this stub fails the navigation instead.
                    throw new NotSupportedException($"A NavigationPage ('{segment}') can only start a path.");
                }
                await navigationPage.PushAsync(page);
            }
            foreach (var page in removed)
            {
                navigationPage.Navigation.RemovePage(page);
            }
            Arrived(leaving, created);
            Destroy(removed);
        }

        private async Task GoBack(bool toRoot)
        {
            var navigationPage = FindNavigationPage(BasePage());
            if (navigationPage == null)
            {
                throw new InvalidOperationException("The page is not in a NavigationPage, so there is nothing to go back to.");
            }
            var leaving = CheckCurrent(navigationPage);
            var stack = navigationPage.Navigation.NavigationStack.ToList();
            if (stack.Count < 2)
            {
                throw new InvalidOperationException("The page is the root of its NavigationPage, so there is nothing to go back to.");
            }
            var target = toRoot ? stack[0] : stack[stack.Count - 2];
            var removed = stack.Skip(stack.IndexOf(target) + 1).ToList();
            // These parameters stay empty, unlike Prism, which marks them as a back navigation, so
            // a view model cannot tell this call from a forward one by its parameters.
            var parameters = new NavigationParameters();
            Call<INavigatingAware>(target, a => a.OnNavigatingTo(parameters));
            if (toRoot)
            {
                await navigationPage.PopToRootAsync();
            }
            else
            {
                await navigationPage.PopAsync();
            }
            Call<INavigatedAware>(leaving, a => a.OnNavigatedFrom(parameters));
            Call<INavigatedAware>(target, a => a.OnNavigatedTo(parameters));
            Destroy(removed);
        }

        /// <summary>
        /// Makes the page of a segment ("Key" or "Key?a=1"), resolves its view model with a navigation
        /// service bound to that page, and calls OnNavigatingTo before it is shown.
        /// </summary>
        private Page CreatePage(string segment, INavigationParameters parameters, List<(Page Page, INavigationParameters Parameters)> created)
        {
            int query = segment.IndexOf('?');
            string key = query < 0 ? segment : segment.Substring(0, query);
            var segmentParameters = new NavigationParameters(query < 0 ? null : segment.Substring(query + 1));
            foreach (var parameter in parameters ?? Enumerable.Empty<KeyValuePair<string, object>>())
            {
                segmentParameters.Add(parameter.Key, parameter.Value);
            }
            var (viewType, viewModelType) = _registry.Get(key);
            Page page;
            try
            {
                // Pages are made with Activator and need a parameterless constructor, unlike
                // Prism, which resolves the page from the container by its key and so can inject
                // into its constructor.
                page = (Page)Activator.CreateInstance(viewType);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            _registry.SetKey(page, key);
            if (viewModelType != null)
            {
                var navigationService = new PageNavigationService(_container, _registry, _application, page);
                page.BindingContext = _container.Resolve(viewModelType, new DependencyOverride(typeof(INavigationService), navigationService));
            }
            Call<INavigatingAware>(page, a => a.OnNavigatingTo(segmentParameters));
            created.Add((page, segmentParameters));
            return page;
        }

        private bool IsNavigationPage(string segment)
        {
            int query = segment.IndexOf('?');
            return typeof(NavigationPage).IsAssignableFrom(_registry.Get(query < 0 ? segment : segment.Substring(0, query)).View);
        }

        /// <summary>
        /// The page of this service, or for the application's service the page shown.
        /// </summary>
        private Page BasePage()
        {
            return _page ?? CurrentPage(_application.MainPage);
        }

        private Page CheckCurrent(NavigationPage navigationPage)
        {
            var page = BasePage();
            if (navigationPage.CurrentPage != page)
            {
                throw new InvalidOperationException($"'{_registry.KeyOf(page)}' is not the current page.");
            }
            return page;
        }

        private void Arrived(Page leaving, List<(Page Page, INavigationParameters Parameters)> created)
        {
            if (leaving != null)
            {
                Call<INavigatedAware>(leaving, a => a.OnNavigatedFrom(created.Last().Parameters));
            }
            foreach (var (page, parameters) in created)
            {
                Call<INavigatedAware>(page, a => a.OnNavigatedTo(parameters));
            }
        }

        private static void Destroy(IEnumerable<Page> pages)
        {
            foreach (var page in pages.Reverse())
            {
                Call<IDestructible>(page, d => d.Destroy());
            }
        }

        /// <summary>
        /// Runs the call on the page and on its view model, where they implement the interface.
        /// </summary>
        private static void Call<T>(Page page, Action<T> call) where T : class
        {
            if (page is T aware)
            {
                call(aware);
            }
            if (page?.BindingContext is T viewModel && !ReferenceEquals(viewModel, page))
            {
                call(viewModel);
            }
        }

        internal static Page CurrentPage(Page page)
        {
            while (page is NavigationPage navigationPage && navigationPage.CurrentPage != null)
            {
                page = navigationPage.CurrentPage;
            }
            return page;
        }

        private static List<Page> PagesOf(Page root)
        {
            var pages = new List<Page>();
            if (root != null)
            {
                pages.Add(root);
            }
            if (root is NavigationPage navigationPage)
            {
                pages.AddRange(navigationPage.Navigation.NavigationStack);
            }
            return pages;
        }

        private static NavigationPage FindNavigationPage(Page page)
        {
            for (var element = page?.Parent; element != null; element = element.Parent)
            {
                if (element is NavigationPage navigationPage)
                {
                    return navigationPage;
                }
            }
            return null;
        }
    }
}
