/*
 * Code-behind that shows an article's markings and lets a page hide two of them through bindable
 * flags.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    /// <summary>
    /// The markings of the current position's article (IArtikelKennzeichenViewModel). A page can leave out the
    /// Besorger and Verfallkontrolle markings.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArtikelKennzeichenView : ContentView
    {
        /// <summary>
        /// The change callback sets the besorger element's IsVisible; it runs only on a change, so
        /// with the default true the element keeps its XAML visibility until set false.
        /// </summary>
        public static readonly BindableProperty IsBesorgerEnabledProperty = BindableProperty.Create(nameof(IsBesorgerEnabled), typeof(bool), typeof(ArtikelKennzeichenView), true, propertyChanged: (b, o, n) => ((ArtikelKennzeichenView)b).besorger.IsVisible = (bool)n);

        /// <summary>
        /// Works the same way for the verfallkontrolle element.
        /// </summary>
        public static readonly BindableProperty IsVerfallkontrolleEnabledProperty = BindableProperty.Create(nameof(IsVerfallkontrolleEnabled), typeof(bool), typeof(ArtikelKennzeichenView), true, propertyChanged: (b, o, n) => ((ArtikelKennzeichenView)b).verfallkontrolle.IsVisible = (bool)n);

        public ArtikelKennzeichenView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Wrapper so XAML and bindings can set the flag by name.
        /// </summary>
        public bool IsBesorgerEnabled
        {
            get => (bool)GetValue(IsBesorgerEnabledProperty);
            set => SetValue(IsBesorgerEnabledProperty, value);
        }

        public bool IsVerfallkontrolleEnabled
        {
            get => (bool)GetValue(IsVerfallkontrolleEnabledProperty);
            set => SetValue(IsVerfallkontrolleEnabledProperty, value);
        }
    }
}
