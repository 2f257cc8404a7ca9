using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    /// <summary>
    /// The current position's article name, coloured and blinking as IPositionBezeichnungViewModel says.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionBezeichnungView : ContentView
    {
        public PositionBezeichnungView()
        {
            InitializeComponent();
        }
    }
}
