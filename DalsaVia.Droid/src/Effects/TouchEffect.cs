/*
 * Gives a Xamarin.Forms element pressed-state feedback on Android: touches on its native view swap
 * a background view between default and touch colors and raise down, cancel and tap callbacks on
 * the Forms effect. OnAttached resolves the views and colors and subscribes, and _inside and
 * _touch carry the press state across touch events and color changes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DalsaVia.Droid.Effects;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using FormsTouchEffect = DalsaVia.Resources.Effects.TouchEffect;

[assembly: ResolutionGroupName("DalsaVia")]
[assembly: ExportEffect(typeof(DalsaVia.Droid.Effects.TouchEffect), nameof(TouchEffect))]

namespace DalsaVia.Droid.Effects
{
	public class TouchEffect : PlatformEffect
	{
		private FormsTouchEffect _effect;
		private Android.Views.View _view;
		private Android.Views.View _backgroundView;

		private Android.Graphics.Color _backgroundColor;
		private Android.Graphics.Color _backgroundColorTouch;
		private bool _inside, _touch;
		private bool _disableSwipe;

		Android.Graphics.Rect _rect;

		protected override void OnAttached()
		{
			// Layouts have no Control, so the container is used, and its first child carries the
			// background color.
			_view = Control ?? Container;
			_backgroundView = Control ?? ((ViewGroup)Container).GetChildAt(0);

			_effect = (FormsTouchEffect)Element.Effects.FirstOrDefault(e => e is FormsTouchEffect);
			// Without the effect or either view, nothing is subscribed.
			if (_effect != null && _view != null && _backgroundView != null)
			{
				_view.Touch += Container_Touch;
				_backgroundColor = FormsTouchEffect.GetBackgroundDefault(Element).ToAndroid();
				_backgroundColorTouch = FormsTouchEffect.GetBackgroundTouch(Element).ToAndroid();
				_backgroundView.SetBackgroundColor(_backgroundColor);
				_effect.BackgroundChanged += Effect_BackgroundChanged;
				_disableSwipe = FormsTouchEffect.GetDisableSwipe(Element);
			}
		}

		async void Container_Touch(object sender, Android.Views.View.TouchEventArgs e)
		{
			// When swiping is disabled, the event is marked handled, so it is consumed here.
			e.Handled = _disableSwipe;
			switch (e.Event.ActionMasked)
			{
				case MotionEventActions.Down:
				case MotionEventActions.PointerDown:
					_inside = true;
					_rect = new Android.Graphics.Rect(_view.Left, _view.Top, _view.Right, _view.Bottom);
					// The short wait lets a Move that leaves the rect clear _inside first, so no
					// pressed state is shown for that press.
					await Task.Delay(20);
					if (_inside)
					{
						_effect.OnTouchDown(Element);
						_touch = true;
						_backgroundView.SetBackgroundColor(_backgroundColorTouch);
					}

					break;

				case MotionEventActions.Move:
					// GetX/GetY are relative to the view, so adding Left/Top puts them in the same
					// space as _rect: with Left 100, width 50 and GetX 60 the point is 160,
					// outside 100–150, so the press is cancelled.
					if (_inside && !_rect.Contains(_view.Left + (int)e.Event.GetX(), _view.Top + (int)e.Event.GetY()))
					{
						_effect.OnCancel(Element);
						_inside = false;
						_touch = false;
						_backgroundView.SetBackgroundColor(_backgroundColor);
					}

					break;

				case MotionEventActions.Up:
				case MotionEventActions.PointerUp:
					if (_inside)
					{
						MainActivity.ContentView.PlaySoundEffect(SoundEffects.Click);
						_touch = true;
						_backgroundView.SetBackgroundColor(_backgroundColorTouch);
						_effect.OnTap(Element);
						_inside = false;
						// The touch color stays for 100 ms; if a new Down has set _inside again
						// meanwhile, resetting the color is left to that press.
						await Task.Delay(100);
						if (!_inside)
						{
							_touch = false;
							_backgroundView.SetBackgroundColor(_backgroundColor);
						}
					}

					break;
			}
		}

		protected override void OnDetached()
		{
			_view.Touch -= Container_Touch;
		}

		private void Effect_BackgroundChanged(object sender, bool touch)
		{
			_backgroundColor = FormsTouchEffect.GetBackgroundDefault(Element).ToAndroid();
			_backgroundColorTouch = FormsTouchEffect.GetBackgroundTouch(Element).ToAndroid();
			if (_touch)
			{
				_backgroundView.SetBackgroundColor(_backgroundColorTouch);
			}
			else
			{
				_backgroundView.SetBackgroundColor(_backgroundColor);
			}
		}
	}
}
