/*
 * Code-behind for a resource dictionary whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Resources
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Templates : ResourceDictionary
	{
		public Templates()
		{
			// Populates this dictionary with the resources declared in the paired XAML.
			InitializeComponent();
		}
	}
}
