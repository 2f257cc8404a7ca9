/*
 * A two-panel input keyboard: MengenGrid holds the digit, clear and undo keys, and DatumGrid holds
 * the month buttons and a year list. The Mode bindable property picks which panel is in view. Each
 * bindable property's static change callback casts the bindable back to KeyboardControl and
 * adjusts enabling, visibility, columns or key colors on the XAML-named elements. Mode changes
 * slide the two panels past each other in Swipe. A horizontal pan drags both panels, and vertical
 * movement before a pan starts cancels the gesture. The flags _isChangingMode, _panning,
 * _panningCancelled and _cancelButtonUp carry state between these asynchronous handlers, while
 * _listYearsSource mirrors ItemSourceYears as selectable YearViewModel items.
 */
using DalsaVia.Builds;
using DalsaVia.Dependencies;
using DalsaVia.Resources.Effects;
using MR.Gestures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Resources.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class KeyboardControl : ContentView
	{
		/// <summary>
		/// Resolved once in the constructor from DependencyService as the global instance, before
		/// InitializeComponent runs.
		/// </summary>
		private IBarcodeScanner _barcodeScanner;
		/// <summary>
		/// Wrappers built from ItemSourceYears. The same list object becomes
		/// ListViewYear.ItemsSource, so IsEnabled and IsSelected written here act on the list's own
		/// items. It stays null until ItemSourceYears is set to a non-null sequence.
		/// </summary>
		List<YearViewModel> _listYearsSource = null;

		/// <summary>
		/// Raised by NextMode while it writes Mode, so that ChangeMode skips its own Swipe and
		/// NextMode can swipe with the direction it already knows.
		/// </summary>
		bool _isChangingMode = false;

		int _lastDirection = 0;
		/// <summary>
		/// Extra distance past SwipeGrid's width where the hidden panel is parked. For example, a
		/// width of 300 parks it at 320 or -320.
		/// </summary>
		private const int SWIPE_OFFSET = 20;

		/// <summary>
		/// Set once a pan or a cancel has reset the pressed key's color, so the key is not reset
		/// twice in one gesture.
		/// </summary>
		bool _cancelButtonUp = false;
		private const int PAN_SWIPE_THRESHOLD = 120;
		/// <summary>
		/// A horizontal pan starts only beyond 10 units of TotalDistance.X. NextMode also reuses
		/// this value as its delay in milliseconds.
		/// </summary>
		private const int PAN_START_THRESHOLD = 10;
		/// <summary>
		/// Before a pan has started, vertical movement beyond 50 units marks the whole gesture
		/// cancelled.
		/// </summary>
		private const int PAN_CANCEL_THRESHOLD = 50;
		bool _panning = false;
		bool _panningCancelled = false;

		/// <summary>
		/// The key under the finger; the pan handler resets its color when a drag takes over.
		/// </summary>
		MR.Gestures.Grid _buttonDown = null;
		/// <summary>
		/// The month button whose TouchEffect command parameter equals SelectedMonth, or null when
		/// none matches.
		/// </summary>
		MR.Gestures.Grid _selectedMonthButton = null;

		uint _lastOffset = 0;

		bool _scanButtonUp;  // fix to prevent event double tap

		#region Mode

		private static void ModeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as KeyboardControl).ChangeMode((KeyboardModes)newValue);
		}

		private static void SubmitButtonChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as KeyboardControl).ChangeSubmitButton((bool)newValue);
		}

		/// <summary>
		/// Every MengenGrid child except ClearGrid follows the new value, so the clear key keeps
		/// the state set by CanClearMenge. All children, ClearGrid included, get their color
		/// refreshed.
		/// </summary>
		private static void CanEnterMengeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			foreach (var child in _self.MengenGrid.Children)
			{
				if (child != _self.ClearGrid)
					child.IsEnabled = (bool)newValue;
				_self.UpdateButtonColor(child as MR.Gestures.Grid, false);
			}
		}

		private static void CanClearMengeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.ClearGrid.IsEnabled = (bool)newValue;
			_self.UpdateButtonColor(_self.ClearGrid, false);
		}

		private static void CanEnterVerfalldatumChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (oldValue != newValue)
			{
				bool bEnabled = (bool)newValue;
				KeyboardControl _self = bindable as KeyboardControl;
				_self.DatumGrid.IsEnabled = bEnabled;
				// Each DatumGrid child that is a Xamarin.Forms.Grid is expected to wrap its month
				// button as the first child. Children of other types yield null and are skipped.
				foreach (var t in _self.DatumGrid.Children)
				{
					MR.Gestures.Grid b = (t as Xamarin.Forms.Grid)?.Children[0] as MR.Gestures.Grid;
					if (b != null)
					{
						b.IsEnabled = bEnabled;
						_self.UpdateButtonColor(b, false);
					}
				}
				// Year items share the enabled state, so the year list follows the same flag as
				// the month buttons.
				if (_self._listYearsSource != null)
				{
					foreach (var year in _self._listYearsSource)
					{
						year.IsEnabled = bEnabled;
					}
				}
			}
		}

		private static void CanUndoChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.UndoGrid.IsEnabled = (bool)newValue;
			_self.UpdateButtonColor(_self.UndoGrid, false);
		}

		private static void CanSwitchModeChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.NextKeyboardGrid.IsEnabled = (bool)newValue;
			_self.UpdateButtonColor(_self.NextKeyboardGrid, false);
		}

		private static void SelectedMonthChanged(BindableObject bindable, object oldValue, object newValue)
		{
			(bindable as KeyboardControl).SelectedMonthChangedInternal((int)newValue);
		}

		/// <summary>
		/// Finds the wrapper whose Year equals the new value. With no list or no match,
		/// selectedYear is null and the list's selection is cleared. SelectItem then moves the
		/// IsSelected flag to match.
		/// </summary>
		private static void SelectedYearChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			YearViewModel selectedYear = _self._listYearsSource?.FirstOrDefault(l => l.Year == ((int)newValue));
			_self.ListViewYear.SelectedItem = selectedYear;
			_self.SelectItem();
			_self.ScrollToItemBehavior.ScrollToItem = selectedYear;
		}

		private static void ItemSourceYearsChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			// Builds fresh wrappers each time, so their IsEnabled must be re-seeded from
			// CanEnterVerfalldatum. A null sequence leaves both the field and the ItemsSource
			// null.
			_self.ListViewYear.ItemsSource = (_self._listYearsSource = ((IEnumerable<int>)newValue)?.Select(s => new YearViewModel(s)).ToList());
			if (_self._listYearsSource != null)
			{
				foreach (var year in _self._listYearsSource)
				{
					year.IsEnabled = _self.CanEnterVerfalldatum;
				}
				_self.SelectItem();
			}
		}

		private static void MengeGridPaddingChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			// Parses the value's text, so any value whose ToString is numeric becomes a uniform
			// padding. Text that does not parse gives the default Thickness.
			_self.MengenGrid.Padding = double.TryParse(newValue.ToString(), out double value) ? new Thickness(value) : default(Thickness);
		}

		/// <summary>
		/// Acts only when the flagged item differs from the item for SelectedYear, so at most one
		/// wrapper keeps IsSelected. For example, if item A is flagged and SelectedYear matches
		/// item B, A is cleared and B is flagged and selected. If nothing matches, A is cleared and
		/// SelectedItem becomes null.
		/// </summary>
		private void SelectItem()
		{
			if (_listYearsSource != null)
			{
				YearViewModel previousSelection = _listYearsSource.Where((y) => y.IsSelected).FirstOrDefault();
				YearViewModel selectedYear = _listYearsSource.Where(y => y.Year == SelectedYear).FirstOrDefault();
				if (previousSelection != selectedYear)
				{
					if (previousSelection != null)
						previousSelection.IsSelected = false;
					ListViewYear.SelectedItem = selectedYear;
					if (selectedYear != null)
						selectedYear.IsSelected = true;
				}
			}
		}

		/// <summary>
		/// Right-handed places the panels at the end with ButtonGrid and ClearGrid in column 2 and
		/// ZeroGrid in column 0. Left-handed mirrors this to the start with columns 0 and 1.
		/// ChangeMode also flips its slide direction from this flag.
		/// </summary>
		private static void IsLeftHandedChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			bool bIsLeftHand = (bool)newValue;
			_self.MengenGrid.HorizontalOptions = bIsLeftHand ? LayoutOptions.Start : LayoutOptions.End;
			_self.DatumGrid.HorizontalOptions = bIsLeftHand ? LayoutOptions.Start : LayoutOptions.End;
			_self.KeyboardHiddenButtonGrid.HorizontalOptions = bIsLeftHand ? LayoutOptions.Start : LayoutOptions.End;
			Xamarin.Forms.Grid.SetColumn(_self.ButtonGrid, bIsLeftHand ? 0 : 2);
			Xamarin.Forms.Grid.SetColumn(_self.ClearGrid, bIsLeftHand ? 0 : 2);
			Xamarin.Forms.Grid.SetColumn(_self.ZeroGrid, bIsLeftHand ? 1 : 0);
		}


		private static void IsKeyboardCollapsedChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			bool bIsVisible = !(bool)newValue;
			_self.KeyboardVisibleGrid.IsVisible = bIsVisible;
			_self.KeyboardHiddenGrid.IsVisible = !bIsVisible;
		}

		/// <summary>
		/// The submit key shows only when the mode is fixed and SubmitButton is true.
		/// ChangeSubmitButton applies the same rule, so either property change yields the same
		/// result.
		/// </summary>
		private static void IsModeFixedChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.NextKeyboardGrid.IsVisible = !(bool)newValue;
			_self.SubmitButtonGrid.IsVisible = (bool)newValue && _self.SubmitButton;
		}

		private static void CollapseDateInputChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.DatumGrid.IsVisible = !(bool)newValue;
		}

		private static void CanSubmitChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.SubmitButtonGrid.IsEnabled = (bool)newValue;
			_self.UpdateButtonColor(_self.SubmitButtonGrid, false);
		}

		private static void ShowCollapseButtonChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.HideKeyboardGrid.IsVisible = (bool)newValue;
		}

		private static void ShowScanButtonChanged(BindableObject bindable, object oldValue, object newValue)
		{
			KeyboardControl _self = bindable as KeyboardControl;
			_self.ScanGrid.IsVisible = (bool)newValue;
		}
		#endregion


		/// <summary>
		/// InitializeComponent must run before the named elements are used. The year template and
		/// handlers are attached only after it.
		/// </summary>
		public KeyboardControl()
		{
			this._barcodeScanner = DependencyService.Get<IBarcodeScanner>(DependencyFetchTarget.GlobalInstance);
			this.InitializeComponent();
			this.ListViewYear.ItemTemplate = CreateYearItemTemplate();
			this.SizeChanged += KeyboardView_SizeChanged;
			this.ListViewYear.ItemTapped += (s, e) =>
			{
				// A tapped item that is not a YearViewModel passes null. The command runs only
				// when CanExecute returns true, and the control itself does not change
				// SelectedYear here.
				int? nYear = (e.Item as YearViewModel)?.Year;
				if (CommandYear?.CanExecute(nYear) == true)
					CommandYear.Execute(nYear);
			};
			UpdateButtonColor(this.ScanGrid, false);
			// Shows the mode-switch icon for whatever Mode holds at construction, because
			// ModeChanged fires only on a later change.
			UpdateNextButton(this.Mode);
		}


		public KeyboardModes Mode
		{
			get { return (KeyboardModes)GetValue(ModeProperty); }
			set { SetValue(ModeProperty, value); }
		}

		public bool SubmitButton
		{
			get { return (bool)GetValue(SubmitButtonProperty); }
			set { SetValue(SubmitButtonProperty, value); }
		}

		public bool CanSwitchMode
		{
			get { return (bool)GetValue(CanSwitchModeProperty); }
			set { SetValue(CanSwitchModeProperty, value); }
		}

		public bool CanEnterMenge
		{
			get { return (bool)GetValue(CanEnterMengeProperty); }
			set { SetValue(CanEnterMengeProperty, value); }
		}

		public bool CanClearMenge
		{
			get { return (bool)GetValue(CanClearMengeProperty); }
			set { SetValue(CanClearMengeProperty, value); }
		}

		public bool CollapseDateInput
		{
			get { return (bool)GetValue(CollapseDateInputProperty); }
			set { SetValue(CollapseDateInputProperty, value); }
		}

		public double MengeGridPadding
		{
			get { return (double)GetValue(MengeGridPaddingProperty); }
			set { SetValue(MengeGridPaddingProperty, value); }
		}

		public bool CanEnterVerfalldatum
		{
			get { return (bool)GetValue(CanEnterVerfalldatumProperty); }
			set { SetValue(CanEnterVerfalldatumProperty, value); }
		}

		public bool CanUndo
		{
			get { return (bool)GetValue(CanUndoProperty); }
			set { SetValue(CanUndoProperty, value); }
		}

		public bool IsLeftHanded
		{
			get { return (bool)GetValue(IsLeftHandedProperty); }
			set { SetValue(IsLeftHandedProperty, value); }
		}

		public bool IsKeyboardCollapsed
		{
			get { return (bool)GetValue(IsKeyboardCollapsedProperty); }
			set { SetValue(IsKeyboardCollapsedProperty, value); }
		}

		public bool IsModeFixed
		{
			get { return (bool)GetValue(IsModeFixedProperty); }
			set { SetValue(IsModeFixedProperty, value); }
		}

		public bool CanSubmit
		{
			get { return (bool)GetValue(CanSubmitProperty); }
			set { SetValue(CanSubmitProperty, value); }
		}

		public bool ShowCollapseButton
		{
			get { return (bool)GetValue(ShowCollapseButtonProperty); }
			set { SetValue(ShowCollapseButtonProperty, value); }
		}

		public bool ShowScanButton
		{
			get { return (bool)GetValue(ShowScanButtonProperty); }
			set { SetValue(ShowScanButtonProperty, value); }
		}

		public System.Windows.Input.ICommand CommandSubmit
		{
			get { return (System.Windows.Input.ICommand)GetValue(CommandSubmitProperty); }
			set { SetValue(CommandSubmitProperty, value); }
		}

		public System.Windows.Input.ICommand CommandDigit
		{
			get { return (System.Windows.Input.ICommand)GetValue(CommandDigitProperty); }
			set { SetValue(CommandDigitProperty, value); }
		}

		public System.Windows.Input.ICommand CommandMonth
		{
			get { return (System.Windows.Input.ICommand)GetValue(CommandMonthProperty); }
			set { SetValue(CommandMonthProperty, value); }
		}

		public System.Windows.Input.ICommand CommandYear
		{
			get { return (System.Windows.Input.ICommand)GetValue(CommandYearProperty); }
			set { SetValue(CommandYearProperty, value); }
		}

		public System.Windows.Input.ICommand CommandUndo
		{
			get { return (System.Windows.Input.ICommand)GetValue(CommandUndoProperty); }
			set { SetValue(CommandUndoProperty, value); }
		}

		public System.Windows.Input.ICommand CommandClear
		{
			get { return (System.Windows.Input.ICommand)GetValue(CommandClearProperty); }
			set { SetValue(CommandClearProperty, value); }
		}

		public int SelectedMonth
		{
			get { return (int)GetValue(SelectedMonthProperty); }
			set { SetValue(SelectedMonthProperty, value); }
		}

		public int SelectedYear
		{
			get { return (int)GetValue(SelectedYearProperty); }
			set { SetValue(SelectedYearProperty, value); }
		}

		public IEnumerable<int> ItemSourceYears
		{
			get { return (IEnumerable<int>)GetValue(ItemSourceYearsProperty); }
			set { SetValue(ItemSourceYearsProperty, value); }
		}
		#region monats verfalldatum tastatur


		/// <summary>
		/// Runs once SwipeGrid has a real width. It parks DatumGrid beyond the right edge with a
		/// zero-length animation and only then reveals it. If CollapseDateInput later hides
		/// DatumGrid again, the next size change repeats this.
		/// </summary>
		private void KeyboardView_SizeChanged(object sender, System.EventArgs e)
		{
			if (!DatumGrid.IsVisible && SwipeGrid.Width > 0 && !CollapseDateInput)
			{
				DatumGrid.TranslateTo(SwipeGrid.Width + SWIPE_OFFSET, 0, 0);
				DatumGrid.IsVisible = true;
			}
		}

		private void ChangeMode(KeyboardModes mode)
		{
			if (!_isChangingMode)
			{
				bool isLeftHanded = this.IsLeftHanded;
				// Menge gives -1 and the other mode gives 1, negated when left-handed. For
				// example, a right-handed switch to Verfalldatum uses 1: DatumGrid enters from
				// +width+offset while MengenGrid leaves toward the negative side.
				int direction = (mode == KeyboardModes.Menge ? -1 : 1) * (isLeftHanded ? -1 : 1);
				Swipe(mode, direction);
			}
			// Runs even while NextMode holds _isChangingMode, so the icon always matches the new
			// mode.
			UpdateNextButton(mode);
		}

		private void UpdateNextButton(KeyboardModes mode)
		{
			DatumImage.IsVisible = (mode == KeyboardModes.Menge);
			MengeImage.IsVisible = (mode == KeyboardModes.Verfalldatum);
		}

		private void ChangeSubmitButton(bool bEnabled)
		{
			SubmitButtonGrid.IsVisible = IsModeFixed & bEnabled;
			UpdateButtonColor(NextKeyboardGrid, false);
			UpdateButtonColor(SubmitButtonGrid, false);
		}

		private async void NextMode(int direction)
		{
			// Toggles between the two modes for a direction of ±1, and the +2 keeps the sum
			// non-negative. For example, (0 - 1 + 2) % 2 = 1 and (1 - 1 + 2) % 2 = 0.
			KeyboardModes mode = (KeyboardModes)((((int)Mode + direction + 2) % 2));
			_isChangingMode = true;
			Mode = mode;
			await Task.Delay(PAN_START_THRESHOLD);
			_isChangingMode = false;
			// If Mode changed again during the delay, that newer change has already been handled,
			// so this swipe is dropped.
			if (Mode == mode)
			{
				Swipe(mode, direction);
			}
		}

		private async void Swipe(KeyboardModes mode, int direction)
		{
			double movePanelMin = this.SwipeGrid.Width + SWIPE_OFFSET;
			// Cancels running slides first so they cannot keep moving the panels after the start
			// positions below are set.
			this.MengenGrid.CancelAnimations();
			this.DatumGrid.CancelAnimations();
			switch (mode)
			{
				case KeyboardModes.Menge:
					DatumGrid.TranslationX = 0;
					DatumGrid.TranslationY = 0;
					// The incoming panel jumps to direction × (width + offset), then both panels
					// animate over 250 ms. The outgoing panel ends on the opposite side.
					MengenGrid.TranslationX = movePanelMin * direction;
					MengenGrid.TranslationY = 0;
					await Task.WhenAll(DatumGrid.TranslateTo(movePanelMin * -1 * direction, 0, 250, null), MengenGrid.TranslateTo(0, 0, 250, null));
					break;
				case KeyboardModes.Verfalldatum:
					MengenGrid.TranslationX = 0;
					MengenGrid.TranslationY = 0;
					DatumGrid.TranslationX = movePanelMin * direction;
					DatumGrid.TranslationY = 0;
					await Task.WhenAll(MengenGrid.TranslateTo(movePanelMin * -1 * direction, 0, 250, null), DatumGrid.TranslateTo(0, 0, 250, null));
					break;
			}
		}



		private void SelectedMonthChangedInternal(int? newValue)
		{
			// initial color gets feeded by SelectedMonth BindableProperty
			_selectedMonthButton = null;
			foreach (var item in DatumGrid.Children)
			{
				if (item is Xamarin.Forms.Grid)
				{
					MR.Gestures.Grid child = (item as Xamarin.Forms.Grid).Children[0] as MR.Gestures.Grid;
					// Each month button's command parameter must parse as an int. A null newValue
					// never equals it, so no button is chosen.
					int nCommandParameter = int.Parse(TouchEffect.GetCommandParameter(child).ToString());
					if (nCommandParameter == newValue)
						_selectedMonthButton = child;
					UpdateButtonColor(child, false);
				}
			}
		}

		#endregion

		#region monats verfalldatum panning

		/// <summary>
		/// Chooses the panel in view from Mode and treats the other panel as the one being dragged
		/// in.
		/// </summary>
		private async void KeyboardVisibleGrid_Panning(object sender, PanEventArgs e)
		{
			Xamarin.Forms.Grid activeGrid, otherGrid;
			if (this.Mode == KeyboardModes.Menge)
			{
				activeGrid = MengenGrid;
				otherGrid = DatumGrid;
			}
			else
			{
				activeGrid = DatumGrid;
				otherGrid = MengenGrid;
			}

			// Once a vertical move has cancelled the gesture, no horizontal pan can start.
			if (!_panningCancelled)
			{
				if (Math.Abs(e.TotalDistance.X) > PAN_START_THRESHOLD && !_panning)
				{
					// A drag that starts on a key resets that key's color once, flagged by
					// _cancelButtonUp.
					if (!_cancelButtonUp && _buttonDown != null)
					{
						UpdateButtonColor(_buttonDown, false);
						_cancelButtonUp = true;
					}
					if (this.CanSwitchMode)
					{
						_panning = true;
						ListViewYear.IsEnabled = false;
						// The animation lasts as many milliseconds as this event's horizontal
						// delta.
						uint offset = (uint)Math.Max(Math.Abs(e.DeltaDistance.X), 0);
						int direction = e.TotalDistance.X == 0 ? 0 : e.TotalDistance.X > 0 ? 1 : -1;
						double movePanelMin = this.SwipeGrid.Width + SWIPE_OFFSET;
						activeGrid.CancelAnimations();
						otherGrid.CancelAnimations();

						// initial
						activeGrid.TranslationX = 0;
						activeGrid.TranslationY = 0;
						// The other panel is placed on the side opposite the drag. For example, a
						// drag of +15 with width 300 puts it at -320 and animates it to -305,
						// while the active panel moves to 15.
						otherGrid.TranslationX = movePanelMin * direction * -1;
						otherGrid.TranslationY = 0;
						await Task.WhenAll(activeGrid.TranslateTo(e.TotalDistance.X, 0, offset), otherGrid.TranslateTo(movePanelMin * direction * -1 + e.TotalDistance.X, 0, offset));
					}
				}
			}
			// Before a pan starts, vertical movement beyond 50 units cancels the gesture. The
			// early return keeps Panning from running.
			if (!_panning)
			{
				if (Math.Abs(e.TotalDistance.Y) > PAN_CANCEL_THRESHOLD)
				{
					_panningCancelled = true;
					if (!_cancelButtonUp && _buttonDown != null)
					{
						UpdateButtonColor(_buttonDown, false);
						_cancelButtonUp = true;
					}
				}
				return;
			}
			if (_panningCancelled)
				return;
			// This is also reached on the same event that started the pan, after its initial
			// animation completes, so Panning sees that event too.
			if (this.CanSwitchMode)
			{
				await Panning(
					activeGrid,
					otherGrid,
					e);
			}
		}
		#endregion
	}
}
