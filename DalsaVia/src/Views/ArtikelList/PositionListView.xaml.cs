/*
 * Switches a list's item template according to a bindable flag: the change callback picks the
 * quantity template when the flag is true and the no-quantity template otherwise, and the
 * constructor applies it once.
 */
using DalsaVia.Resources.Behaviors;

using Microsoft.Extensions.Logging;

using Prism.Behaviors;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Views.ArtikelList
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PositionListView : ContentView
	{
		public static BindableProperty IsMengeVisibleProperty = BindableProperty.Create(nameof(IsMengeVisible),
																						typeof(bool),
																						typeof(PositionMenu),
																						defaultValue: true,
																						defaultBindingMode: BindingMode.TwoWay,
																						propertyChanged: IsMengeVisibleChanged);

		private static void IsMengeVisibleChanged(BindableObject bindable, object oldValue, object newValue)
		{

			var plv = (PositionListView)bindable;
			if ((bool)newValue)
			{
				plv.listView.ItemTemplate = plv.listViewMengeTemplate;
			}
			else
			{
				plv.listView.ItemTemplate = plv.listViewKeineMengeTemplate;
			}
		}

		public PositionListView()
		{
			this.InitializeComponent();

			// The default value raises no change callback, so the first template is set here,
			// after InitializeComponent has created listView and both templates.
			IsMengeVisibleChanged(this, IsMengeVisible, IsMengeVisible);
		}

		public bool IsMengeVisible
		{
			get => (bool)GetValue(IsMengeVisibleProperty);
			set => SetValue(IsMengeVisibleProperty, value);
		}
	}
}
