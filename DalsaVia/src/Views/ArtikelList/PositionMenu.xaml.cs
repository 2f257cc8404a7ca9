/*
 * A menu view whose bindable properties show or hide its action buttons and set two labels. Each
 * property has a static change callback that casts the bindable object back to the menu and copies
 * the new value onto an element named in the XAML. The constructor runs most callbacks once with
 * the current values. Xamarin.Forms only calls propertyChanged when a value actually changes, so
 * without that run the elements would keep their XAML state while the properties still hold their
 * defaults. Changing the Lagerort availability also recomputes the visibility of invStackLayout.
 */
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PositionMenu : ContentView
	{
		/// <summary>
		/// Every availability flag defaults to false, so each button stays hidden until a binding
		/// or setter supplies true. The binding mode is OneWay, so the menu never writes back to
		/// the view model.
		/// </summary>
		public static BindableProperty IsLagerkorrekturAvailableProperty = BindableProperty.Create(nameof(IsLagerkorrekturAvailable), typeof(bool), typeof(PositionMenu), false,
		propertyChanged: IsLagerkorrekturAvailableChanged, defaultBindingMode: BindingMode.OneWay);
		public static BindableProperty IsInventurvormerkungAvailableProperty = BindableProperty.Create(nameof(IsInventurvormerkungAvailable), typeof(bool), typeof(PositionMenu), false,
		propertyChanged: IsInventurvormerkungAvailableChanged, defaultBindingMode: BindingMode.OneWay);
		public static BindableProperty IsPreisetikettAvailableProperty = BindableProperty.Create(nameof(IsPreisetikettAvailable), typeof(bool), typeof(PositionMenu), false,
		propertyChanged: IsPreisetikettAvailableChanged, defaultBindingMode: BindingMode.OneWay);
		public static BindableProperty IsChangeLagerortAvailableProperty = BindableProperty.Create(nameof(IsChangeLagerortAvailable), typeof(bool), typeof(PositionMenu), false,
		propertyChanged: IsChangeLagerortAvailableChanged, defaultBindingMode: BindingMode.OneWay);
		/// <summary>
		/// The empty default never reaches extraMenuLbl, because the constructor does not replay
		/// this callback. The label keeps its XAML text until a value is set.
		/// </summary>
		public static BindableProperty ExtraMenuLabelProperty = BindableProperty.Create(nameof(ExtraMenuLabel), typeof(string), typeof(PositionMenu), "",
		propertyChanged: ExtraMenuLabelChanged, defaultBindingMode: BindingMode.OneWay);
		/// <summary>
		/// The default "Lagerort" is pushed onto LagerortBtn by the constructor, so the button
		/// shows it even when nothing is bound.
		/// </summary>
		public static BindableProperty ChangeLagerortCmdLabelProperty = BindableProperty.Create(nameof(ChangeLagerortCmdLabel), typeof(string), typeof(PositionMenu), "Lagerort",
		propertyChanged: ChangeLagerortCmdLabelChanged, defaultBindingMode: BindingMode.OneWay);
		public static BindableProperty IsChangeCapacityAvailableProperty = BindableProperty.Create(nameof(IsChangeCapacityAvailable), typeof(bool), typeof(PositionMenu), false,
		propertyChanged: IsChangeCapacityAvailableChanged, defaultBindingMode: BindingMode.OneWay);
		public static BindableProperty IsBestellungAvailableProperty = BindableProperty.Create(nameof(IsBestellungAvailable), typeof(bool), typeof(PositionMenu), false,
		propertyChanged: IsBestellungAvailableChanged, defaultBindingMode: BindingMode.OneWay);
		public static BindableProperty IsClearAvailableProperty = BindableProperty.Create(nameof(IsClearAvailable), typeof(bool), typeof(PositionMenu), false,
		propertyChanged: IsClearAvailableChanged, defaultBindingMode: BindingMode.OneWay);
		private static void ExtraMenuLabelChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			// A null value passes through the cast unchanged and leaves the label's Text null.
			menu.extraMenuLbl.Text = (string)newValue;
		}

		private static void IsInventurvormerkungAvailableChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			menu.InventurvormerkungBtn.IsVisible = (bool)newValue;
		}

		private static void IsLagerkorrekturAvailableChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			menu.LagerkorrekturBtn.IsVisible = (bool)newValue;
		}

		private static void IsPreisetikettAvailableChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			menu.PreisetikettBtn.IsVisible = (bool)newValue;
		}

		private static void IsChangeLagerortAvailableChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			// The button's visibility is set first, so the group check below already sees the new
			// state.
			menu.LagerortBtn.IsVisible = (bool)newValue;
			// Only this callback recomputes the group, so changes to the other buttons do not
			// alter invStackLayout's visibility.
			menu.UpdateInventurGroupVisibility();
		}

		private static void IsChangeCapacityAvailableChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			menu.LagerkapazitaetBtn.IsVisible = (bool)newValue;
		}

		private static void IsClearAvailableChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			menu.ClearButton.IsVisible = (bool)newValue;
		}

		private static void IsBestellungAvailableChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// The unboxing cast assumes a bool. The property is declared with typeof(bool), so
			// values of other types do not reach it.
			var menu = (PositionMenu)bindable;
			menu.BestellenBtn.IsVisible = (bool)newValue;
			// Only a view model that offers ordering has ShowBestellMenu, so the command is bound only where the button shows.
			if ((bool)newValue) menu.BestellenBtn.SetBinding(Button.CommandProperty, "ShowBestellMenu");
		}

		private static void ChangeLagerortCmdLabelChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var menu = (PositionMenu)bindable;
			menu.LagerortBtn.Text = (string)newValue;
		}

		public PositionMenu()
		{
			InitializeComponent();
			// The current value is passed as both old and new value, which is harmless because no
			// callback reads oldValue.
			IsLagerkorrekturAvailableChanged(this, IsLagerkorrekturAvailable, IsLagerkorrekturAvailable);
			IsInventurvormerkungAvailableChanged(this, IsInventurvormerkungAvailable, IsInventurvormerkungAvailable);
			IsPreisetikettAvailableChanged(this, IsPreisetikettAvailable, IsPreisetikettAvailable);
			// This also runs UpdateInventurGroupVisibility, so the group's initial visibility
			// reflects the children's state after construction.
			IsChangeLagerortAvailableChanged(this, IsChangeLagerortAvailable, IsChangeLagerortAvailable);
			ChangeLagerortCmdLabelChanged(this, ChangeLagerortCmdLabel, ChangeLagerortCmdLabel);
			IsChangeCapacityAvailableChanged(this, IsChangeCapacityAvailable, IsChangeCapacityAvailable);
			// With the default false, no Command binding is attached at construction time.
			IsBestellungAvailableChanged(this, IsBestellungAvailable, IsBestellungAvailable);
			IsClearAvailableChanged(this, IsClearAvailable, IsClearAvailable);
		}

		/// <summary>
		/// The wrappers go through GetValue and SetValue, so setting a property from code or from a
		/// XAML binding fires the same callback.
		/// </summary>
		public bool IsLagerkorrekturAvailable
		{
			get => (bool)GetValue(IsLagerkorrekturAvailableProperty);
			set => SetValue(IsLagerkorrekturAvailableProperty, value);
		}

		public bool IsInventurvormerkungAvailable
		{
			get => (bool)GetValue(IsInventurvormerkungAvailableProperty);
			set => SetValue(IsInventurvormerkungAvailableProperty, value);
		}

		public bool IsPreisetikettAvailable
		{
			get => (bool)GetValue(IsPreisetikettAvailableProperty);
			set => SetValue(IsPreisetikettAvailableProperty, value);
		}

		public bool IsChangeLagerortAvailable
		{
			get => (bool)GetValue(IsChangeLagerortAvailableProperty);
			set => SetValue(IsChangeLagerortAvailableProperty, value);
		}

		public bool IsChangeCapacityAvailable
		{
			get => (bool)GetValue(IsChangeCapacityAvailableProperty);
			set => SetValue(IsChangeCapacityAvailableProperty, value);
		}

		public bool IsBestellungAvailable
		{
			get => (bool)GetValue(IsBestellungAvailableProperty);
			set => SetValue(IsBestellungAvailableProperty, value);
		}

		public bool IsClearAvailable
		{
			get => (bool)GetValue(IsClearAvailableProperty);
			set => SetValue(IsClearAvailableProperty, value);
		}

		public string ExtraMenuLabel
		{
			get => (string)GetValue(ExtraMenuLabelProperty);
			set => SetValue(ExtraMenuLabelProperty, value);
		}

		public string ChangeLagerortCmdLabel
		{
			get => (string)GetValue(ChangeLagerortCmdLabelProperty);
			set => SetValue(ChangeLagerortCmdLabelProperty, value);
		}

		/// <summary>
		/// Any returns false for a group with no children, so an empty group is hidden. A group
		/// where at least one child is visible, such as LagerortBtn, is shown.
		/// </summary>
		private void UpdateInventurGroupVisibility() => invStackLayout.IsVisible = invStackLayout.Children.Any(c => c.IsVisible);
	}
}
