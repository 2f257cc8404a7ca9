// Stands in for Prism.Services.IPageDialogService of Prism.Forms (not served here): alerts through
// Xamarin.Forms' Page.DisplayAlert on the page shown.
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task DisplayAlertAsync(string title, string message, string cancelButton);

        /// <summary>
        /// True when the accept button was chosen.
        /// </summary>
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
    }

    internal sealed class PageDialogService : IPageDialogService
    {
        private readonly Application _application;

        public PageDialogService(Application application)
        {
            _application = application;
        }

        public Task DisplayAlertAsync(string title, string message, string cancelButton)
        {
            return CurrentPage().DisplayAlert(title, message, cancelButton);
        }

        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton)
        {
            return CurrentPage().DisplayAlert(title, message, acceptButton, cancelButton);
        }

        private Page CurrentPage()
        {
            // Only NavigationPages are walked. Prism's lookup also follows modal, tabbed and
            // master-detail pages.
            return PageNavigationService.CurrentPage(_application.MainPage) ?? throw new InvalidOperationException("No page is shown to display the alert on.");
        }
    }
}
