/*
 * Defines a Xamarin.Forms page derived from BaseContentPage, whose content comes from XAML
 * compiled at build time.
 */
using DalsaVia.Views.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.Einstellungen {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EinstellungenPage : BaseContentPage {

        #region CONSTRUCTOR

        public EinstellungenPage() {
            // Builds the controls declared in the XAML; named elements are null until this call
            // has run.
            this.InitializeComponent();
        }

        #endregion CONSTRUCTOR

    } // Class

} // Namespace
