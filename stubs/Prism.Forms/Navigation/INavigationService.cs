// Stands in for the navigation interfaces of Prism.Forms (not served here): the members DalsaVia calls.
using System;
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        /// <summary>
        /// "X" pushes X, "A/B" pushes both, "../X" replaces the current page by X, "/NavigationPage/X"
        /// sets a new main page. Segments may carry a query string ("X?key=value").
        /// </summary>
        Task<INavigationResult> NavigateAsync(string name);

        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);

        Task<INavigationResult> GoBackAsync();

        Task<INavigationResult> GoBackToRootAsync();
    }

    public interface INavigationResult
    {
        bool Success { get; }

        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }

        public Exception Exception { get; set; }
    }

    /// <summary>
    /// Called on the view model (or page) before it is shown, with the parameters of the navigation.
    /// </summary>
    public interface INavigatingAware
    {
        void OnNavigatingTo(INavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    /// <summary>
    /// Called on the view model (or page) of a page that leaves the navigation stack.
    /// </summary>
    public interface IDestructible
    {
        void Destroy();
    }

    public static class NavigationServiceExtensions
    {
        /// <summary>
        /// The keys of the pages from the main page down to the page of this service, e.g.
        /// "/NavigationPage/StartPage/EinstellungenPage"; null when that page is not shown.
        /// </summary>
        public static string GetNavigationUriPath(this INavigationService navigationService)
        {
            return (navigationService as PageNavigationService)?.GetUriPath();
        }
    }
}
