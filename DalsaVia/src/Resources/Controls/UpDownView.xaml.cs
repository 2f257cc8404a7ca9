/*
 * Turns taps on grids in the XAML into up and down commands, with visual feedback. The press
 * handler paints the pressed grid's first child after a short wait. The release handler runs
 * CommandUp or CommandDown, chosen by the grid's TouchEffect command parameter, and then restores
 * the colour after 150 ms. Colours are copied from three named grids rather than set directly.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using DalsaVia.Resources.Effects;
using MR.Gestures;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Grid = MR.Gestures.Grid;

namespace DalsaVia.Resources.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpDownView : ContentView
    {
        /// <summary>
        /// Both commands are invoked with a null parameter, and only when CanExecute returns true;
        /// if a command is unset, pressing its button does nothing.
        /// </summary>
        public static BindableProperty CommandUpProperty = BindableProperty.Create(nameof(CommandUp), typeof(ICommand), typeof(KeyboardControl));

        public static BindableProperty CommandDownProperty = BindableProperty.Create(nameof(CommandDown), typeof(ICommand), typeof(KeyboardControl));

        public ICommand CommandUp
        {
            get => (ICommand)GetValue(CommandUpProperty);
            set => SetValue(CommandUpProperty, value);
        }

        public ICommand CommandDown
        {
            get => (ICommand)GetValue(CommandDownProperty);
            set => SetValue(CommandDownProperty, value);
        }
        private Grid _buttonDown;

        public UpDownView()
        {
            InitializeComponent();
        }

        private async void Grid_Down(object sender, DownUpEventArgs e)
        {
            var button = sender as Grid;
            _buttonDown = button;
            await Task.Delay(20);
            UpdateButtonColor(button, true);
        }

        private async void Grid_Up(object sender, DownUpEventArgs e)
        {
            var button = sender as Grid;
            _buttonDown = null;
            // A cancelled gesture or a disabled grid skips the command but still gets its colour
            // reset below.
            if (!e.Cancelled && button.IsEnabled)
            {
                var commandParameter = TouchEffect.GetCommandParameter(button)?.ToString();
                if (commandParameter != null)
                {
                    // Only the exact strings "+" and "-" trigger a command; any other parameter is
                    // ignored.
                    switch (commandParameter)
                    {
                        case "+":
                            if (CommandUp?.CanExecute(null) == true)
                            {
                                CommandUp.Execute(null);
                            }
                            break;
                        case "-":
                            if (CommandDown?.CanExecute(null) == true)
                            {
                                CommandDown.Execute(null);
                            }
                            break;
                    }
                }
            }

            // Keeps the pressed colour visible for 150 ms, so even a quick tap shows feedback
            // before the normal colour returns.
            await Task.Delay(150);
            UpdateButtonColor(button);
        }

        private void UpdateButtonColor(Grid button, bool down = false)
        {
            // Disabled takes precedence over pressed: a disabled grid always gets the disabled
            // colour, whatever the down flag says.
            if (!button.IsEnabled)
            {
                button.Children[0].BackgroundColor = DisabledButtonBackgroundGrid.BackgroundColor;
            }
            else
            {
                if (down)
                {
                    button.Children[0].BackgroundColor = SelectedButtonBackgroundGrid.BackgroundColor;
                }
                else
                {
                    button.Children[0].BackgroundColor = ButtonBackgroundGrid.BackgroundColor;
                }
            }
        }
    }
}
