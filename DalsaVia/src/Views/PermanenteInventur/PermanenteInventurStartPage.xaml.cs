/*
 * XAML-built start page for PermanenteInventur; the base class passes appearing and disappearing
 * to its view model.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.PermanenteInventur
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermanenteInventurStartPage : Common.BaseContentPage
    {
        public PermanenteInventurStartPage()
        {
            InitializeComponent();
        }
    }
}
