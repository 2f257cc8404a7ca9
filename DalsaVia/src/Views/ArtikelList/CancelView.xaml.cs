using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    /// <summary>
    /// Asks whether to discard or only interrupt the list; shown while the view model's ShouldCancel is true.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CancelView : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CancelView), propertyChanged: (b, o, n) => ((CancelView)b).labelText.Text = (string)n);

        public CancelView()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
