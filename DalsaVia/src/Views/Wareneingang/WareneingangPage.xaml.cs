/*
 * Code-behind for a page built on the shared base page from compiled XAML.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WareneingangPage : Views.Common.BaseContentPage
    {
        public WareneingangPage()
        {
            InitializeComponent();
        }
    }
}
