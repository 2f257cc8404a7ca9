// Stands in for Prism.Forms' page registration (not served here): navigation keys mapped to page and view-model types.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal sealed class NavigationRegistry
    {
        private readonly Dictionary<string, (Type View, Type ViewModel)> _pages = new Dictionary<string, (Type View, Type ViewModel)>();

        private readonly ConditionalWeakTable<Page, string> _keys = new ConditionalWeakTable<Page, string>();

        public void Register(string key, Type view, Type viewModel)
        {
            _pages[key] = (view, viewModel);
        }

        /// <summary>
        /// The page and view-model types of a key. "NavigationPage" stands for Xamarin.Forms'
        /// NavigationPage (without view model) when no page is registered under that name.
        /// </summary>
        public (Type View, Type ViewModel) Get(string key)
        {
            if (_pages.TryGetValue(key, out var entry))
            {
                return entry;
            }
            if (key == nameof(NavigationPage))
            {
                return (typeof(NavigationPage), null);
            }
            throw new KeyNotFoundException($"No page is registered for navigation under the key '{key}'.");
        }

        public void SetKey(Page page, string key)
        {
            _keys.AddOrUpdate(page, key);
        }

        public string KeyOf(Page page)
        {
            return _keys.TryGetValue(page, out var key) ? key : page.GetType().Name;
        }
    }
}
