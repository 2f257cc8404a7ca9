/*
 * Code-behind for a XAML-defined page, compiled at build time, adding no logic beyond its base
 * page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DalsaVia.Resources.Controls;
using DalsaVia.Views.Common;

namespace DalsaVia.Views.Kapazitaet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditKapazitaetPage : BaseContentPage
	{
		public EditKapazitaetPage()
		{
			// Builds the controls declared in the page's XAML; without it the page stays empty.
			InitializeComponent();
		}
	}
}
