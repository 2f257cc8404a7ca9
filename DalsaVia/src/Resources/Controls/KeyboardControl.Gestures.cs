/*
 * Handles touch input for the keyboard control: horizontal panning between the quantity grid and
 * the date grid, and press/release handling of the keypad buttons. Panning keeps the active grid
 * under the finger and places the other grid one width beside it. On release, either
 * KeyboardVisibleGrid_Panned finishes or cancels the mode switch, or KeyboardVisibleGrid_Up snaps
 * the grids back. The fields _panning, _panningCancelled, _lastDirection, _lastOffset,
 * _cancelButtonUp and _buttonDown carry state between these handlers. Button release handlers run
 * the bound commands and restore the button colour after a delay.
 */
using VelviTix.Poco.Action;
using VelviTix.Poco.Basis;
using DalsaVia.Dependencies;
using DalsaVia.Resources.Converters;
using DalsaVia.Resources.Effects;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DalsaVia.Resources.Controls {
	public partial class KeyboardControl : ContentView {
		/// <summary>
		/// Each pan event animates for as many milliseconds as the finger moved in that event, so a
		/// 12 px step takes 12 ms.
		/// </summary>
		private async Task Panning(Grid activeGrid, Grid otherGrid, MR.Gestures.PanEventArgs e) {
			//Geschwindigkeitsscheck pro Event
			uint duration = (uint)Math.Max(Math.Abs(e.DeltaDistance.X), 0);

			//Wischrichtung überschreiben
			int direction = e.TotalDistance.X == 0 ? 0 : e.TotalDistance.X > 0 ? 1 : -1;
			// Distance the inactive grid is parked from the visible one.
			double width = SwipeGrid.Width + SWIPE_OFFSET;

			//Undefinierte Richtung abfangen
			if(direction == 0) {
				// With no net movement, direction is taken opposite to this event's delta, so a
				// delta of +5 gives -1.
				direction = e.DeltaDistance.X > 0 ? -1 : 1;
			}

			//Richtung geändert -> gegenüberliegende Grid neu setzen
			if(direction != _lastDirection) {
				// On a direction change the other grid jumps instantly (duration 0) to the
				// opposite side, e.g. width 400 and direction 1 puts it at -400.
				await otherGrid.TranslateTo(width * direction * -1, 0, 0);
			}

			_lastDirection = direction;
			// Kept for KeyboardVisibleGrid_Up, which reuses this direction and duration to snap
			// back.
			_lastOffset = duration;

			//Wischen ausführen
			activeGrid.CancelAnimations();
			otherGrid.CancelAnimations();
			// Both grids move together so the other grid stays one width away: total 50, direction
			// 1 and width 400 give 50 and -350.
			await Task.WhenAll(
				 activeGrid.TranslateTo(e.TotalDistance.X, 0, duration),
				 otherGrid.TranslateTo(width * direction * -1 + e.TotalDistance.X, 0, duration));
		}

		private async void KeyboardVisibleGrid_Panned(object sender, MR.Gestures.PanEventArgs e) {
			// Only a pan marked as started and not cancelled by a button continues; both flags are
			// reset either way so the next gesture starts clean.
			if(!_panning || _panningCancelled) {
				_panning = false;
				_panningCancelled = false;
				return;
			} else {
				_panning = false;
				_panningCancelled = false;
			}

			if(CanSwitchMode) {
				ListViewYear.IsEnabled = true;
				// A long drag or a fast flick counts as a swipe.
				var swipe = Math.Abs(e.TotalDistance.X) > PAN_SWIPE_THRESHOLD || Math.Abs(e.Velocity.X) > 1000;

				if(Mode == KeyboardModes.Menge) {
					await Panned(MengenGrid, DatumGrid, swipe, e);
				} else {
					await Panned(DatumGrid, MengenGrid, swipe, e);
				}
			}
		}

		private async void KeyboardVisibleGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			// If KeyboardVisibleGrid_Panned runs during this delay it clears _panning, and this
			// handler then returns without moving the grids.
			await Task.Delay(100);

			//Wischen einleiten
			Grid activeGrid;
			Grid otherGrid;
			if(Mode == KeyboardModes.Menge) {
				activeGrid = MengenGrid;
				otherGrid = DatumGrid;
			} else {
				activeGrid = DatumGrid;
				otherGrid = MengenGrid;
			}
			double width = SwipeGrid.Width + SWIPE_OFFSET;

			if(!_panning || _panningCancelled) {
				_panning = false;
				_panningCancelled = false;
				return;
			} else {
				_panning = false;
				_panningCancelled = false;
			}

			if(CanSwitchMode) {

				activeGrid.CancelAnimations();
				otherGrid.CancelAnimations();

				await Task.WhenAll(
					 activeGrid.TranslateTo(0, 0, _lastOffset),
					 otherGrid.TranslateTo(width * _lastDirection * -1, 0, _lastOffset));

				// Exact positions are set after the animation so the grids rest correctly even if
				// it was cancelled.
				activeGrid.TranslationX = 0;
				otherGrid.TranslationX = width * -1;
			}

			_lastDirection = 0;
		}

		private async Task Panned(Grid activeGrid, Grid otherGrid, bool swipe, MR.Gestures.PanEventArgs e) {
			var width = SwipeGrid.Width + SWIPE_OFFSET;
			int direction = e.TotalDistance.X == 0 ? 0 : e.TotalDistance.X > 0 ? 1 : -1;

			if(swipe) {
				// The +2 keeps the sum non-negative: with Mode as 0, direction 1 gives (0+1+2)%2 =
				// 1 and direction -1 gives (0-1+2)%2 = 1, so either direction toggles; direction 0
				// leaves the value unchanged.
				var mode = (KeyboardModes)(((int)Mode + direction + 1 + 1) % 2);

				_isChangingMode = true;
				Mode = mode;

				//Verzögerung um OnPropertyChanged einzuleiten -> Ueberspringe Panned Events dazwischen
				await Task.Delay(PAN_START_THRESHOLD);

				_isChangingMode = false;

				// If Mode does not hold the new value after the delay, swipe is cleared and the
				// snap-back branch below runs instead.
				if(Mode == mode) {
					//Geschwindigkeit umrechnen
					var speed = Math.Max(Math.Abs(e.Velocity.X / 1000 * 1.0), 0.5);
					uint duration = (uint)((width - Math.Abs(e.TotalDistance.X)) / speed);

					//Nachlauf des Pan-Gestures ausführen
					activeGrid.CancelAnimations();
					otherGrid.CancelAnimations();

					await Task.WhenAll(
						 activeGrid.TranslateTo(width * direction, 0, duration, Easing.CubicOut),
						 otherGrid.TranslateTo(0, 0, duration, Easing.CubicOut));
				} else {
					swipe = false;
				}
			}

			// Snap-back lasts one millisecond per pixel of total drag, so 80 px takes 80 ms.
			if(!swipe) {
				//Geschwindigkeitsscheck pro Event
				uint duration = (uint)Math.Max(Math.Abs(e.TotalDistance.X), 0);

				//Richtung setzen, wenn immer noch undefiniert
				if(direction == 0) {
					// Falls back to the last direction seen by Panning, then to 1.
					direction = _lastDirection;
				}

				//Undefinierte Richtung abfangen
				if(direction == 0) {
					direction = 1;
				}

				//Nachlauf des Pan-Gestures ausführen
				activeGrid.CancelAnimations();
				otherGrid.CancelAnimations();

				await Task.WhenAll(
					 activeGrid.TranslateTo(0, 0, duration),
					 otherGrid.TranslateTo(width * direction * -1, 0, duration));

				activeGrid.TranslationX = 0;
				otherGrid.TranslationX = width * -1;
			}

			_lastDirection = 0;
		}

		/// <summary>
		/// The pressed colour appears only after a SWIPE_OFFSET millisecond delay, and only if the
		/// touch was not cancelled meanwhile.
		/// </summary>
		private async void Grid_Down(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;
			_cancelButtonUp = false;
			_buttonDown = button;

			await Task.Delay(SWIPE_OFFSET);
			if(!_cancelButtonUp) {
				UpdateButtonColor(button, true);
			}
		}

		private async void Grid_UpBase(MR.Gestures.Grid button) {
			// Restores the normal colour 150 ms after release.
			await Task.Delay(150);
			UpdateButtonColor(button, false);
		}

		private void Grid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;
			_buttonDown = null;
			if(!_cancelButtonUp && !e.Cancelled && button.IsEnabled) {
				// "C" clears; any other parameter must be an integer string, because int.Parse
				// throws otherwise.
				var digitParameter = TouchEffect.GetCommandParameter(button)?.ToString();
				if(digitParameter != null) {
					if(digitParameter == "C") {
						if(CommandClear?.CanExecute(null) ?? false) {
							CommandClear.Execute(null);
						}
					} else {
						int digit = int.Parse(digitParameter);
						if(CommandDigit?.CanExecute(digit) ?? false) {
							CommandDigit.Execute(digit);
						}
					}
				}
			}

			Grid_UpBase(button);
		}
		private void MonatGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;
			_buttonDown = null;
			if(!_cancelButtonUp && !e.Cancelled && button.IsEnabled) {
				int month = int.Parse(TouchEffect.GetCommandParameter(button).ToString());
				if(CommandMonth?.CanExecute(month) ?? false) {
					CommandMonth.Execute(month);
				}
			}

			Grid_UpBase(button);
		}
		private void UndoGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;
			if(!_cancelButtonUp && !e.Cancelled && button.IsEnabled) {
				if(CommandUndo?.CanExecute(null) ?? false) {
					CommandUndo.Execute(null);
				}
			}

			Grid_UpBase(button);
		}

		private void NextKeyboardGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;
			if(!_cancelButtonUp && !e.Cancelled && button.IsEnabled) {
				// Marks the current pan as cancelled so this touch does not also switch grids.
				_panningCancelled = true;
				if(CanSwitchMode) {
					// The step is 1 in Menge mode and -1 otherwise, negated for left-handed
					// layout.
					NextMode((Mode == KeyboardModes.Menge ? 1 : -1) * (IsLeftHanded ? -1 : 1));
				}
			}

			Grid_UpBase(button);
		}

		private void SubmitButtonGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;
			if(!_cancelButtonUp && !e.Cancelled && button.IsEnabled) {
				_panningCancelled = true;
				if(CommandSubmit != null) {
					CommandSubmit.Execute(null);
				}
			}

			Grid_UpBase(button);
		}


		private void HideKeyboardGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;

			if(!_cancelButtonUp && !e.Cancelled && button.IsEnabled) {
				IsKeyboardCollapsed = true;
				// When quantity entry is not allowed, collapsing also switches to the date mode.
				if(!CanEnterMenge && CanSwitchMode) {
					Mode = KeyboardModes.Verfalldatum;
				}
			}

			Grid_UpBase(button);
		}

		private void KeyboardHiddenButtonGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;

			if(!_cancelButtonUp && !e.Cancelled && button.IsEnabled) {
				IsKeyboardCollapsed = false;
			}

			Grid_UpBase(button);
		}

		private void UpdateButtonColor(MR.Gestures.Grid button, bool down = false) {
			// These two buttons are never recoloured.
			if(button == HideKeyboardGrid || button == KeyboardHiddenButtonGrid) {
				return;
			}

			if(!button.IsEnabled) {
				// The first child is recoloured with the colour copied from a reference grid.
				button.Children[0].BackgroundColor = DisabledButtonBackgroundGrid.BackgroundColor;
				return;
			}

			// The selected month button stays highlighted after release.
			if(down || _selectedMonthButton == button) {
				button.Children[0].BackgroundColor = SelectedButtonBackgroundGrid.BackgroundColor;
			} else {
				button.Children[0].BackgroundColor = ButtonBackgroundGrid.BackgroundColor;
			}
		}

		private async void ScanGrid_Down(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;

			_scanButtonUp = false;
			_cancelButtonUp = false;
			_buttonDown = button;

			// The scanner starts only if the button is still held and the touch was not cancelled
			// after PAN_CANCEL_THRESHOLD milliseconds; starting it also cancels panning.
			await Task.Delay(PAN_CANCEL_THRESHOLD);

			if(!_cancelButtonUp && !_scanButtonUp) {
				_panningCancelled = true;
				_barcodeScanner.ScanButtonDown();
				UpdateButtonColor(button, true);
			}
		}

		private void ScanGrid_Up(object sender, MR.Gestures.DownUpEventArgs e) {
			var button = sender as MR.Gestures.Grid;

			_scanButtonUp = true;
			// ScanButtonUp is called on every release, even when the press never started the
			// scanner.
			_barcodeScanner.ScanButtonUp();
			Grid_UpBase(button);
		}
	}
}
