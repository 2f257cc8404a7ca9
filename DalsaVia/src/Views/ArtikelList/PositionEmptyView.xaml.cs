/*
 * A content view whose bindable hidden flag controls the visibility of its positionMenu element:
 * the menu is shown when the flag is false and hidden when it is true.
 */
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PositionEmptyView : ContentView
    {
		public static BindableProperty IsPositionMenuHiddenProperty =
			BindableProperty.Create(nameof(IsPositionMenuHidden), typeof(bool),typeof(PositionEmptyView), default(bool),BindingMode.TwoWay,null,IsPositionMenuHiddenChanged);

		/// <summary>
		/// Runs when the bindable value changes; it assumes the bindable is a PositionEmptyView and
		/// newValue is a bool.
		/// </summary>
		private static void IsPositionMenuHiddenChanged(BindableObject bindable, object oldValue, object newValue)
		{
            ((PositionEmptyView)bindable).positionMenu.IsVisible = !(bool)newValue;
		}
		public bool IsPositionMenuHidden
		{
            get;set;

		}
		public PositionEmptyView()
        {
            InitializeComponent();
            // Applies the initial state after positionMenu exists, because the callback does not
            // fire for the default value.
            IsPositionMenuHiddenChanged(this,IsPositionMenuHidden,IsPositionMenuHidden);
		}
	}
}
