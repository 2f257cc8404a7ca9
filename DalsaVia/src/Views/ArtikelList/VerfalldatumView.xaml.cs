/*
 * Shows a bindable text value across three parallel sets of labels: a "Verfall" prefix, a spacer
 * and a text label. Each time Text changes, TextChanged picks one of two layouts. A value that is
 * null or contains a dot goes into the text labels, with a plain "Verfall" prefix and two-space
 * spacers. Any other value is appended to the prefix, the spacers are emptied and the text labels
 * get a zero-width space.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    /// <summary>
    /// Anzeige eines MHD im Format DD.MM.YYYY
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerfalldatumView : ContentView
    {
        /// <summary>
        /// Registered with TextChanged as its change callback, so every value set through Text or a
        /// binding updates the labels.
        /// </summary>
        public static BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(VerfalldatumView), null, BindingMode.OneWay, null, TextChanged);


        static void TextChanged(BindableObject bindable,
                  object oldValue, object newValue)
        {
            var view = (VerfalldatumView)bindable;

            string text = (string)newValue;
            // For example, "31.12.2024" takes this branch, while "abgelaufen" or "" takes the
            // other.
            if (text == null || text.Contains("."))
            {
                view.labelVerfall1.Text = "Verfall";
                view.labelVerfall2.Text = "Verfall";
                view.labelVerfall3.Text = "Verfall";
                view.labelSpace1.Text = "  ";
                view.labelSpace2.Text = "  ";
                view.labelSpace3.Text = "  ";
                view.labelText1.Text = text;
                view.labelText2.Text = text;
                view.labelText3.Text = text;
            }
            else
            {
                // Here the value is shown inside the prefix labels, and the spacers are cleared.
                view.labelVerfall1.Text = "Verfall " + text;
                view.labelVerfall2.Text = "Verfall " + text;
                view.labelVerfall3.Text = "Verfall " + text;
                view.labelSpace1.Text = "";
                view.labelSpace2.Text = "";
                view.labelSpace3.Text = "";
                // Nullbreit Space (s. http://www.fileformat.info/info/unicode/char/200b/index.htm)
                view.labelText1.Text = "\u200B";
                view.labelText2.Text = "\u200B";
                view.labelText3.Text = "\u200B";
            }
        }

        public VerfalldatumView()
        {
            // This creates the labels that TextChanged writes to.
            InitializeComponent();
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
