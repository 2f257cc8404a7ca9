/*
 * XAML-built Umlagerung page; its base class passes appearing and disappearing to the view model.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Umlagerung
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UmlagerungPage : Common.BaseContentPage
    {
        public UmlagerungPage()
        {
            InitializeComponent();
        }
    }
}
