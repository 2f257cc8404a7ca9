/*
 * Fades an attached view's opacity in a repeating cycle while IsActive is true. Turning IsActive
 * on starts a named animation on the view. Its repeat callback counts down Repeat, and when the
 * count runs out it sets IsActive back to false, which aborts the animation by that name. The
 * view's binding context is copied onto the behavior so IsActive can be bound.
 */
using System;
using Xamarin.Forms;

namespace DalsaVia.Resources.Behaviors
{
    public class BlinkBehavior : Behavior<View>
    {
        /// <summary>
        /// Shared by Animate and AbortAnimation so that deactivating stops exactly this animation.
        /// </summary>
        private const string BLINK_BEHAVIOR_ANIMATION = "BlinkBehaviorAnimation";

        public static readonly BindableProperty IsActiveProperty =
            BindableProperty.Create("IsActive", typeof(bool), typeof(BlinkBehavior), false, BindingMode.TwoWay, null,
                OnIsActiveChanged);

        /// <summary>
        /// Cycles still to run; -1 is a kept value that means repeat forever.
        /// </summary>
        private int _repeatRemaining;

        public bool IsActive
        {
            get => (bool) GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private static void OnIsActiveChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = bindable as BlinkBehavior;
            var view = behavior?.AssociatedObject;
            if (view != null)
            {
                if ((bool) newValue)
                {
                    behavior._repeatRemaining = behavior.Repeat;
                    Animation animation;
                    if (behavior.Smooth)
                        animation = new Animation(d =>
                        {
                            // Smooth runs d from 0 to 2, so opacity rises from 0 to 1 over the
                            // first half and falls back to 0 over the second; for example d = 1.5
                            // gives opacity 0.5.
                            if (d < 1)
                                view.Opacity = d * 1;
                            else
                                view.Opacity = 2 - d;
                        }, 0, 1 * 2L, Easing.SinInOut, null);
                    else
                        animation = new Animation(d => { view.Opacity = d * 1; }, 0, 1 * 1L, Easing.SinInOut, null);
                    // Ticks every 16 ms; Smooth doubles the length so that each half of the fade
                    // lasts Duration ms.
                    view.Animate(BLINK_BEHAVIOR_ANIMATION, animation, 16,
                        (uint) (behavior.Smooth ? 2 : 1) * behavior.Duration, null, (d, cancelled) =>
                        {
                            // An abort, caused by IsActive turning false, leaves the view fully
                            // opaque rather than mid-fade.
                            if (cancelled) view.Opacity = 1;
                        }, () =>
                        {
                            // With Repeat = 3, the count goes 3 to 2 and 2 to 1 with a repeat each
                            // time, then 1 to 0 stops and clears IsActive, so three cycles run;
                            // Repeat of 0 or 1 gives one cycle.
                            if (behavior._repeatRemaining == -1) return true;
                            behavior._repeatRemaining--;
                            var repeat = behavior._repeatRemaining > 0;
                            if (!repeat) behavior.IsActive = false;
                            return repeat;
                        });
                }
                else
                {
                    view.AbortAnimation(BLINK_BEHAVIOR_ANIMATION);
                }
            }
        }

        public uint Duration { get; set; }

        public int Repeat { get; set; }

        public bool Smooth { get; set; }

        public View AssociatedObject { get; private set; }

        protected override void OnAttachedTo(View bindable)
        {
            AssociatedObject = bindable;

            // Behaviors don't take the view's binding context, so it is copied now and on each
            // change to let IsActive bindings resolve.
            if (bindable.BindingContext != null) BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
            base.OnAttachedTo(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Unsubscribing stops a detached behavior from following the view's context.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
