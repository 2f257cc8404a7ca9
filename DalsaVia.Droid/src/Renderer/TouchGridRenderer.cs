/*
 * Renders a TouchGrid as a native Android GridView that starts with the element's background
 * color, turns blue when a finger goes down and gray when it lifts.
 */
using System;
using Android.Content;
using Android.Views;
using DalsaVia.Droid.Renderer;
using DalsaVia.Resources.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GridView = Android.Widget.GridView;

[assembly: ExportRenderer(typeof(TouchGrid), typeof(TouchGridRenderer))]

namespace DalsaVia.Droid.Renderer
{
    public class TouchGridRenderer : ViewRenderer<TouchGrid, GridView>
    {
        GridView gridView;

        public TouchGridRenderer(Context context)
            : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TouchGrid> e)
        {
            base.OnElementChanged(e);

            // The native GridView is created only once, and later element changes reuse it.
            if (Control == null)
            {
                gridView = new GridView(Context);
                SetNativeControl(gridView);
            }

            // Unhooking the old element's handler before hooking the new one keeps a single Touch
            // subscription on the reused control.
            if (e.OldElement != null)
            {
                Control.Touch -= Control_Touch;
            }

            if (e.NewElement != null)
            {
                gridView.SetBackgroundColor(e.NewElement.BackgroundColor.ToAndroid());
                Control.Touch += Control_Touch;
            }
        }

        void Control_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    gridView.SetBackgroundColor(Color.Blue.ToAndroid());
                    // Leaving the event unhandled lets the GridView process the touch too.
                    e.Handled = false;

                    break;

                case MotionEventActions.Up:
                    gridView.SetBackgroundColor(Color.Gray.ToAndroid());

                    break;
            }
        }
    }
}
