/*
 * XAML-built page whose base class reports appearing and disappearing to its view model.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.PermanenteInventur
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PermanenteInventurPage : Common.BaseContentPage
    {
        public PermanenteInventurPage()
        {
            InitializeComponent();
        }
    }
}
