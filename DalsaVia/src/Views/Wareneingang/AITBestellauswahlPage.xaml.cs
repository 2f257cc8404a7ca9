/*
 * Code-behind of a page whose layout lives in its XAML, compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Wareneingang
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AITBestellauswahlPage : Common.BaseContentPage
    {
        public AITBestellauswahlPage()
        {
            InitializeComponent();
        }
    }
}
