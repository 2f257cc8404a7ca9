/*
 * Builds the cell template for a year list in this keyboard control. Each cell stacks a grid
 * holding the item's Year label inside an outer button grid. The outer grid's background switches
 * to a disabled colour when the item's IsEnabled is false. The inner grid stays transparent unless
 * IsSelected is true. Colours are looked up through FindStaticResource each time a cell is
 * created.
 */
using System.ComponentModel;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DalsaVia.ViewModels.Filters;
using VelviTix;

namespace DalsaVia.Resources.Controls
{
	public partial class KeyboardControl : ContentView
	{
        public event PropertyChangedEventHandler PropertyChanged;        

        private DataTemplate CreateYearItemTemplate()
        {
            // The factory runs once per created cell, so each cell gets its own styles and
            // triggers and repeats the resource lookups; a missing key throws while the cell is
            // being built.
            return new DataTemplate(() =>
            {
                var buttonStyle = new Style(typeof(Grid));
                buttonStyle.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = FindStaticResource("AIT2ButtonBackground")
                });
                // The binding resolves against the cell's item, so an item with IsEnabled false
                // swaps to the disabled colour; otherwise the base setter's colour applies.
                var disabledTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsEnabled"),
                    Value = false
                };
                disabledTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = FindStaticResource("AIT2DisabledButtonBackground")
                });
                buttonStyle.Triggers.Add(disabledTrigger);

                // Layered inside the button grid: transparent so the button colour shows through,
                // and covering it with the selected colour only while IsSelected is true.
                var selectionStyle = new Style(typeof(Grid));
                selectionStyle.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = Color.Transparent
                });
                var selectedTrigger = new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding("IsSelected"),
                    Value = true
                };
                selectedTrigger.Setters.Add(new Setter
                {
                    Property = VisualElement.BackgroundColorProperty,
                    Value = FindStaticResource("AIT2SelectedButtonBackground")
                });
                selectionStyle.Triggers.Add(selectedTrigger);

                var yearLabel = new Label
                {
                    FontSize = 22d
                };
                yearLabel.SetBinding(Label.TextProperty, new Binding("Year"));

                var selectionGrid = new Grid
                {
                    Style = selectionStyle
                };
                selectionGrid.Children.Add(yearLabel);

                var buttonGrid = new Grid
                {
                    WidthRequest = -1d,
                    HeightRequest = -1d,
                    Margin = new Thickness(0d, 0d, 0d, 4d),
                    Style = buttonStyle
                };
                buttonGrid.Children.Add(selectionGrid);

                return new ViewCell
                {
                    View = buttonGrid
                };
            });
        }

        /// <summary>
        /// The control's own Resources are searched before the application's, so a local key hides
        /// an app-wide one with the same name.
        /// </summary>
        private object FindStaticResource(string key)
        {
            object value;
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            throw new KeyNotFoundException(string.Format("StaticResource not found for key {0}", key));
        }
	}
}
