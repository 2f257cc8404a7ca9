using DalsaVia.ViewModels.Common;
using Xamarin.Forms;

namespace DalsaVia.Views.Common
{
    /// <summary>
    /// Root of every page: tells the page's view model when the page appears and disappears.
    /// </summary>
    public class BaseContentPage : ContentPage
    {
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as PageViewModelBase)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as PageViewModelBase)?.OnDisappearing();
        }
    }
}
