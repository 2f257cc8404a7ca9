/*
 * Shows position info whose Besorger and Verfallkontrolle sections can be switched off through two
 * bindable bool properties. Each property's change callback swaps the binding of a condition
 * element named in XAML and sets the visibility of the matching item and text elements. The first
 * callback for a section stores that XAML binding in a static field, so it can be put back when
 * the section is re-enabled. Both properties default to true, so a callback runs only once a value
 * is set.
 */
using DalsaVia.Resources.Behaviors;
using DalsaVia.Resources.TriggerActions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionInfoPopupView : ContentView
    {
        /// <summary>
        /// Holds the XAML condition binding, taken from the first view whose IsBesorgerEnabled
        /// changes; because the field is static, every instance that re-enables the section gets
        /// this same binding object.
        /// </summary>
        private static BindingBase _besorgerBinding;
        private static BindingBase _verfallkontrolleBinding;

        /// <summary>
        /// Defaults to true and binds two-way; setting it to false runs IsBesorgerEnabledChanged,
        /// which hides the Besorger row.
        /// </summary>
        public static BindableProperty IsBesorgerEnabledProperty = BindableProperty.Create(
            nameof(IsBesorgerEnabled),
            typeof(bool),
            typeof(PositionInfoPopupView),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: IsBesorgerEnabledChanged);
        public bool IsBesorgerEnabled
        {
            get { return (bool)GetValue(IsBesorgerEnabledProperty); }
            set { SetValue(IsBesorgerEnabledProperty, value); }
        }

        private static void IsBesorgerEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PositionInfoPopupView view = (PositionInfoPopupView)bindable;

            // The binding is cached before any replacement below, so the cache holds the XAML
            // binding rather than the constant-false one; if these steps were swapped, re-enabling
            // would restore false.
            if (_besorgerBinding == null)
            {
                _besorgerBinding = view.BesorgerCondition.Binding;
            }

            if (oldValue != newValue)
            {
                bool isEnabled = (bool)newValue;

                if (isEnabled)
                {
                    view.BesorgerCondition.Binding = _besorgerBinding;
                }
                else
                {
                    // can't just change the Value property because the condition is just testing for empty
                    // values except where . (the bound object) is explicitly false
                    view.BesorgerCondition.Binding = new Binding(".", source: false);
                }

                // Hides both the item and its text, so disabling removes the row as well as
                // neutralising the condition.
                view.ItemBesorger.IsVisible = isEnabled;
                view.TextBesorger.IsVisible = isEnabled;
            }
        }


        /// <summary>
        /// Works the same way as IsBesorgerEnabledProperty, but for the Verfallkontrolle condition
        /// and elements.
        /// </summary>
        public static BindableProperty IsVerfallkontrolleEnabledProperty = BindableProperty.Create(
            nameof(IsVerfallkontrolleEnabled),
            typeof(bool),
            typeof(PositionInfoPopupView),
            defaultValue: true,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: IsVerfallkontrolleEnabledChanged);
        public bool IsVerfallkontrolleEnabled
        {
            get { return (bool)GetValue(IsVerfallkontrolleEnabledProperty); }
            set { SetValue(IsVerfallkontrolleEnabledProperty, value); }
        }

        private static void IsVerfallkontrolleEnabledChanged(BindableObject bindable, object oldValue, object newValue)
        {
            PositionInfoPopupView view = (PositionInfoPopupView)bindable;

            if (_verfallkontrolleBinding == null)
            {
                _verfallkontrolleBinding = view.VerfallkontrolleCondition.Binding;
            }

            if (oldValue != newValue)
            {
                bool isEnabled = (bool)newValue;

                if (isEnabled)
                {
                    view.VerfallkontrolleCondition.Binding = _verfallkontrolleBinding;
                }
                else
                {
                    // can't just change the Value property because the condition is just testing for empty
                    // values except where . (the bound object) is explicitly false
                    view.VerfallkontrolleCondition.Binding = new Binding(".", source: false);
                }

                view.ItemVerfallkontrolle.IsVisible = isEnabled;
                view.TextVerfallkontrolle.IsVisible = isEnabled;
            }
        }

        public PositionInfoPopupView()
        {
            // Creates the named elements that the change callbacks use.
            InitializeComponent();
        }
    }
}
