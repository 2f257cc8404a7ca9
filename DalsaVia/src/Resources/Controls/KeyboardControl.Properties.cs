/*
 * Declares the bindable properties of the keyboard control, so a page or view model can drive its
 * mode, which inputs and buttons are enabled or shown, its layout, the selected month and year,
 * and the commands it exposes. Every property except the commands registers a static callback that
 * Xamarin.Forms invokes when the stored value changes. A private year item class gives each year
 * entry its own change-notifying selected and enabled state.
 */
using DalsaVia.Helpers;
using DalsaVia.Resources.Controls.Buttons;
using BDS.Logging;
using MR.Gestures;
using Prism.Mvvm;
using Prism.Services;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Resources.Controls
{
    public partial class KeyboardControl : ContentView
    {
        /// <summary>
        /// Starts in KeyboardModes.Menge; the two-way default lets a mode switch made inside the
        /// control flow back to a bound source property, and ModeChanged reacts to changes from
        /// either side.
        /// </summary>
        public static BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(KeyboardModes), typeof(KeyboardControl), KeyboardModes.Menge, BindingMode.TwoWay, null, ModeChanged);

        public static BindableProperty SubmitButtonProperty = BindableProperty.Create(nameof(SubmitButton), typeof(bool), typeof(KeyboardControl), false, BindingMode.TwoWay, null, SubmitButtonChanged);

        /// <summary>
        /// All Can… flags default to true and are one-way, so the control only reads them from the
        /// source, while CollapseDateInput, IsLeftHanded and IsModeFixed are one-way with a default
        /// of false.
        /// </summary>
        public static BindableProperty CanSwitchModeProperty = BindableProperty.Create(nameof(CanSwitchMode), typeof(bool), typeof(KeyboardControl), true, BindingMode.OneWay, null, CanSwitchModeChanged);

        public static BindableProperty CanEnterMengeProperty = BindableProperty.Create(nameof(CanEnterMenge), typeof(bool), typeof(KeyboardControl), true, BindingMode.OneWay, null, CanEnterMengeChanged);

        public static BindableProperty CanClearMengeProperty = BindableProperty.Create(nameof(CanClearMenge), typeof(bool), typeof(KeyboardControl), true, BindingMode.OneWay, null, CanClearMengeChanged);

        public static BindableProperty CollapseDateInputProperty = BindableProperty.Create(nameof(CollapseDateInput), typeof(bool), typeof(KeyboardControl), false, BindingMode.OneWay, null, CollapseDateInputChanged);

        /// <summary>
        /// Two-way, so a padding value the control sets on itself is also written back to the bound
        /// source.
        /// </summary>
        public static BindableProperty MengeGridPaddingProperty = BindableProperty.Create(nameof(MengeGridPadding), typeof(double), typeof(KeyboardControl), null, BindingMode.TwoWay, null, MengeGridPaddingChanged);

        public static BindableProperty CanEnterVerfalldatumProperty = BindableProperty.Create(nameof(CanEnterVerfalldatum), typeof(bool), typeof(KeyboardControl), true, BindingMode.OneWay, null, CanEnterVerfalldatumChanged);

        public static BindableProperty CanUndoProperty = BindableProperty.Create(nameof(CanUndo), typeof(bool), typeof(KeyboardControl), true, BindingMode.OneWay, null, CanUndoChanged);

        public static BindableProperty IsLeftHandedProperty = BindableProperty.Create(nameof(IsLeftHanded), typeof(bool), typeof(KeyboardControl), false, BindingMode.OneWay, null, IsLeftHandedChanged);

        /// <summary>
        /// Two-way so that collapsing or expanding the keyboard from within the control also
        /// updates the bound source.
        /// </summary>
        public static BindableProperty IsKeyboardCollapsedProperty = BindableProperty.Create(nameof(IsKeyboardCollapsed), typeof(bool), typeof(KeyboardControl), false, BindingMode.TwoWay, null, IsKeyboardCollapsedChanged);

        public static BindableProperty IsModeFixedProperty = BindableProperty.Create(nameof(IsModeFixed), typeof(bool), typeof(KeyboardControl), false, BindingMode.OneWay, null, IsModeFixedChanged);

        public static BindableProperty CanSubmitProperty = BindableProperty.Create(nameof(CanSubmit), typeof(bool), typeof(KeyboardControl), true, BindingMode.OneWay, null, CanSubmitChanged);

        /// <summary>
        /// The command properties default to null and register no change callback, so binding a
        /// different command causes no control-side update.
        /// </summary>
        public static BindableProperty CommandSubmitProperty = BindableProperty.Create(nameof(CommandSubmit), typeof(ICommand), typeof(KeyboardControl), default(ICommand), BindingMode.OneWay);

        public static BindableProperty CommandDigitProperty = BindableProperty.Create(nameof(CommandDigit), typeof(ICommand), typeof(KeyboardControl), default(ICommand), BindingMode.OneWay);

        public static BindableProperty CommandMonthProperty = BindableProperty.Create(nameof(CommandMonth), typeof(ICommand), typeof(KeyboardControl), default(ICommand), BindingMode.OneWay);

        public static BindableProperty CommandYearProperty = BindableProperty.Create(nameof(CommandYear), typeof(ICommand), typeof(KeyboardControl), default(ICommand), BindingMode.OneWay);

        public static BindableProperty CommandUndoProperty = BindableProperty.Create(nameof(CommandUndo), typeof(ICommand), typeof(KeyboardControl), default(ICommand), BindingMode.OneWay);

        public static BindableProperty CommandClearProperty = BindableProperty.Create(nameof(CommandClear), typeof(ICommand), typeof(KeyboardControl), default(ICommand), BindingMode.OneWay);

        /// <summary>
        /// Month and year are two-way: a value set on the control is written back to the source,
        /// and SelectedMonthChanged or SelectedYearChanged run on changes from either side.
        /// </summary>
        public static BindableProperty SelectedMonthProperty = BindableProperty.Create(nameof(SelectedMonth), typeof(int), typeof(KeyboardControl), null, BindingMode.TwoWay, null, SelectedMonthChanged);

        public static BindableProperty SelectedYearProperty = BindableProperty.Create(nameof(SelectedYear), typeof(int), typeof(KeyboardControl), null, BindingMode.TwoWay, null, SelectedYearChanged);

        /// <summary>
        /// ItemSourceYearsChanged runs only when a different sequence is assigned; adding or
        /// removing items in the same collection does not change the property value and so does not
        /// call it.
        /// </summary>
        public static BindableProperty ItemSourceYearsProperty = BindableProperty.Create(nameof(ItemSourceYears), typeof(IEnumerable<int>), typeof(KeyboardControl), default(IEnumerable<int>), BindingMode.OneWay, null, ItemSourceYearsChanged);

        /// <summary>
        /// The collapse and scan buttons are both visible by default, and the two-way mode writes a
        /// visibility change made by the control back to the source.
        /// </summary>
        public static BindableProperty ShowCollapseButtonProperty = BindableProperty.Create(nameof(ShowCollapseButton), typeof(bool), typeof(KeyboardControl), true, BindingMode.TwoWay, null, ShowCollapseButtonChanged);

        public static BindableProperty ShowScanButtonProperty = BindableProperty.Create(nameof(ShowScanButton), typeof(bool), typeof(KeyboardControl), true, BindingMode.TwoWay, null, ShowScanButtonChanged);

        /// <summary>
        /// Wraps one year number and adds selected and enabled flags that notify bindings through
        /// Prism's BindableBase.
        /// </summary>
        private class YearViewModel : BindableBase
        {
            private bool _isSelected;
            private bool _isEnabled;

            public YearViewModel(int year)
            {
                Year = year;
            }

            /// <summary>
            /// Year raises no change notification, so changing it after construction does not
            /// refresh views bound to it.
            /// </summary>
            public int Year { get; set; }
            /// <summary>
            /// SetProperty updates the backing field and raises PropertyChanged only when the new
            /// value differs, so assigning the same flag again triggers no refresh.
            /// </summary>
            public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }
            public bool IsEnabled { get => _isEnabled; set => SetProperty(ref _isEnabled, value); }
        }
    }
}
