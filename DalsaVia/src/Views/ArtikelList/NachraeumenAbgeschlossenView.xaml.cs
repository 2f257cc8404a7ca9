/*
 * Plain content view with no code of its own; InitializeComponent builds its whole layout from
 * markup.
 */
using DalsaVia.Resources.TriggerActions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NachraeumenAbgeschlossenView : ContentView
    {
        public NachraeumenAbgeschlossenView()
        {
            InitializeComponent();
        }
    }
}
