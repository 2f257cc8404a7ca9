/*
 * Code-behind for a Xamarin.Forms page deriving from BaseContentPage, with its XAML compiled at
 * build time.
 */
using DalsaVia.Views.Common;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Lagerkorrektur
{
    [SuppressMessage("StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "XAML class")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LagerkorrekturPage : BaseContentPage
    {
        /// <summary>
        /// Builds the XAML-defined controls; named control fields stay null until this runs.
        /// </summary>
        public LagerkorrekturPage() => InitializeComponent();
    }
}
