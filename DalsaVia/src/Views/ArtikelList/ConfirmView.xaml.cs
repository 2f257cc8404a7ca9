/*
 * Shows a title and a message in two labels. Setting Title or Text, by code or binding, stores the
 * string in its bindable property, whose change callback copies it into the matching label.
 */
using DalsaVia.Resources.TriggerActions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmView : ContentView
    {
        /// <summary>
        /// With no default given, the value starts as null; the callback fires only on a real
        /// change, so until then the label keeps whatever text its markup set.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ConfirmView), propertyChanged: TextChanged);

        private static void TextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ConfirmView)bindable).labelText.Text = (string)newValue;
        }

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(ConfirmView), propertyChanged: TitleChanged);

        private static void TitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ConfirmView)bindable).labelTitle.Text = (string)newValue;
        }

        public ConfirmView()
        {
            InitializeComponent();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
