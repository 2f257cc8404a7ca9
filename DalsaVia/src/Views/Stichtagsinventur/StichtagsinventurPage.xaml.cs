/*
 * Code-behind for a Xamarin.Forms page built on a shared base page, with its XAML compiled at
 * build time.
 */
using DalsaVia.ViewModels.Stichtagsinventur;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Stichtagsinventur
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StichtagsinventurPage : Common.BaseContentPage
    {
        public StichtagsinventurPage()
        {
            // Builds the elements defined in the page's XAML; they exist only after this call.
            InitializeComponent();
        }
    }
}
