/*
 * XAML-built AIT2 order selection page; appearing and disappearing reach its view model through
 * the base class.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Wareneingang
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AIT2BestellauswahlPage : Common.BaseContentPage
    {
        public AIT2BestellauswahlPage()
        {
            InitializeComponent();
        }
    }
}
