using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    /// <summary>
    /// The current position's quantity with its prefix (IMengeViewModel); highlighted while it is being typed.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MengeView : ContentView
    {
        public MengeView()
        {
            InitializeComponent();
        }
    }
}
