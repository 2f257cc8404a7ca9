/*
 * Xamarin.Forms page whose compiled XAML layout is built in its constructor.
 */
using DalsaVia.Resources.Controls;
using DalsaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Bestellen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BestellungPage : BaseContentPage
	{
		public BestellungPage ()
		{
            // Elements named in the XAML stay null until this call assigns them.
            InitializeComponent();
		}
    }
}
