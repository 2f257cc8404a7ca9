using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Sichtkontrolle
{
    /// <summary>
    /// Lets the user pick the area to check (Lager, Sichtwahl, Freiwahl) while IsLagerauswahlVisible is true.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LagerArtikeltypAuswahlView : ContentView
    {
        public LagerArtikeltypAuswahlView()
        {
            InitializeComponent();
        }
    }
}
