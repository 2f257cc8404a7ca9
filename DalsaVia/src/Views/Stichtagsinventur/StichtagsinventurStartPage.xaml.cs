/*
 * Code-behind for a compiled XAML page built on BaseContentPage, whose constructor only loads the
 * markup.
 */
using Prism.Navigation;
using DalsaVia.Resources.Fonts;
using DalsaVia.Resources.TriggerActions;
using DalsaVia.ViewModels.Stichtagsinventur;
using DalsaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Stichtagsinventur
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class StichtagsinventurStartPage : BaseContentPage
	{
        public StichtagsinventurStartPage ()
		{
			// Builds the controls declared in the page's XAML; this must run before any named
			// element is used.
			InitializeComponent ();
		}
    }
}
