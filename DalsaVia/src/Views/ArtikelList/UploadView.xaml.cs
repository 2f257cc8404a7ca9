/*
 * Reusable Xamarin.Forms view with a bindable Text property; setting it directly or through a
 * binding fires a callback that copies the string into the labelText element from its XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UploadView : ContentView
    {
        public static BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(UploadView), defaultBindingMode: BindingMode.OneWay, propertyChanged: TextChanged);

        /// <summary>
        /// Runs only when Text actually changes, so labelText keeps its XAML text until Text is
        /// first set.
        /// </summary>
        static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (UploadView)bindable;
            control.labelText.Text = (string)newValue;
        }

        public UploadView()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
