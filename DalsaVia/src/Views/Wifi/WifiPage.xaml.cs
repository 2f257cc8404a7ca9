/*
 * Code-behind whose constructor builds the page's views from its compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Wifi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WifiPage : Common.BaseContentPage
    {
        public WifiPage()
        {
            InitializeComponent();
        }
    }
}
