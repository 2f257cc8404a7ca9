/*
 * Shared side of a routing effect whose platform code, found through the effect id, draws the
 * touch colours. Attached properties carry each view's settings to that code, and the platform
 * calls OnTouchDown, OnCancel and OnTap, which raise BackgroundChanged with the touched element as
 * sender, so one subscriber can serve many views.
 */
using System;
using Xamarin.Forms;

namespace DalsaVia.Resources.Effects
{
    /// <summary>
    /// Touch feedback for any view: the platform half shows BackgroundTouch while the view is
    /// pressed and BackgroundDefault otherwise, and reports down, cancel and tap here.
    /// </summary>
    public class TouchEffect : RoutingEffect
    {
        /// <summary>
        /// Read per view by the platform code; views that never set it get the default given here.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);

        public static readonly BindableProperty BackgroundDefaultProperty =
            BindableProperty.CreateAttached("BackgroundDefault", typeof(Color), typeof(TouchEffect), Color.Transparent);

        public static readonly BindableProperty BackgroundTouchProperty =
            BindableProperty.CreateAttached("BackgroundTouch", typeof(Color), typeof(TouchEffect), Color.LightGray);

        public static readonly BindableProperty DisableSwipeProperty =
            BindableProperty.CreateAttached("DisableSwipe", typeof(bool), typeof(TouchEffect), false);

        /// <summary>
        /// The id must equal the platform resolution group and effect export name; if none matches,
        /// Xamarin.Forms attaches no platform effect and nothing reacts to touches.
        /// </summary>
        public TouchEffect() : base("DalsaVia.TouchEffect")
        {
        }

        /// <summary>
        /// Raised with true while the view is pressed, with false when it is released.
        /// </summary>
        public event EventHandler<bool> BackgroundChanged;

        public static object GetCommandParameter(BindableObject view) => view.GetValue(CommandParameterProperty);
        public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);
        /// <summary>
        /// The casts rely on the typed defaults, so an unset view returns the default rather than
        /// null.
        /// </summary>
        public static Color GetBackgroundDefault(BindableObject view) => (Color)view.GetValue(BackgroundDefaultProperty);
        public static void SetBackgroundDefault(BindableObject view, Color value) => view.SetValue(BackgroundDefaultProperty, value);
        public static Color GetBackgroundTouch(BindableObject view) => (Color)view.GetValue(BackgroundTouchProperty);
        public static void SetBackgroundTouch(BindableObject view, Color value) => view.SetValue(BackgroundTouchProperty, value);
        public static bool GetDisableSwipe(BindableObject view) => (bool)view.GetValue(DisableSwipeProperty);
        public static void SetDisableSwipe(BindableObject view, bool value) => view.SetValue(DisableSwipeProperty, value);

        public void OnTouchDown(Element element) => BackgroundChanged?.Invoke(element, true);

        public void OnCancel(Element element) => BackgroundChanged?.Invoke(element, false);

        /// <summary>
        /// Ends the pressed state just like OnCancel, so the event gives no separate signal for a
        /// tap.
        /// </summary>
        public void OnTap(Element element) => BackgroundChanged?.Invoke(element, false);
    }
}
