/*
 * XAML-built NachraeumListe page; the base class passes appearing and disappearing to its view
 * model.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Sichtkontrolle
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NachraeumListePage : Common.BaseContentPage
    {
        public NachraeumListePage()
        {
            InitializeComponent();
        }
    }
}
