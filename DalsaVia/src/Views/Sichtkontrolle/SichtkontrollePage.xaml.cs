/*
 * Code-behind for a compiled XAML page derived from BaseContentPage; it only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalsaVia.Views.Common;

namespace DalsaVia.Views.Sichtkontrolle
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SichtkontrollePage : BaseContentPage
	{
		public SichtkontrollePage()
		{
			// Builds the controls declared in XAML; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
