/*
 * XAML-built start page; its base class passes page appearance to its view model.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartPage : Views.Common.BaseContentPage
    {
        public StartPage()
        {
            InitializeComponent();
        }
    }
}
