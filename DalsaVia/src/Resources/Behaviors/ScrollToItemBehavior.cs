/*
 * Scrolls a ListView to whichever item is bound to ScrollToItem. On each change the items source
 * is searched for the new value, through the groups' members when grouping is on. A found item is
 * scrolled into view. Any other value, null included, scrolls to the first top-level entry when
 * ScrollToTopOnNull is true. The list's binding context is mirrored onto the behavior so
 * ScrollToItem can be bound.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace DalsaVia.Resources.Behaviors
{
    public class ScrollToItemBehavior : Behavior<ListView>
    {
        /// <summary>
        /// Lists with more items than this scroll to their first or last item without animation.
        /// </summary>
        private const int SCROLL_TO_END_ANIMATE_THRESHOLD = 20;

        public static readonly BindableProperty ScrollToItemProperty =
            BindableProperty.Create("ScrollToItem", typeof(object), typeof(ScrollToItemBehavior), null,
                BindingMode.OneWay, null, OnScrollToItemChanged);

        public static readonly BindableProperty ScrollToTopOnNullProperty =
            BindableProperty.Create("ScrollToTopOnNull", typeof(bool), typeof(BlinkBehavior), true,
                BindingMode.OneWay);

        public object ScrollToItem
        {
            get => GetValue(ScrollToItemProperty);
            set => SetValue(ScrollToItemProperty, value);
        }

        public bool ScrollToTopOnNull
        {
            get => (bool) GetValue(ScrollToTopOnNullProperty);
            set => SetValue(ScrollToTopOnNullProperty, value);
        }

        public ListView AssociatedObject { get; private set; }

        private static void OnScrollToItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var behavior = bindable as ScrollToItemBehavior;
            var view = behavior?.AssociatedObject;
            // Returns early when the behavior is not attached or the list has no items source.
            var items = view?.ItemsSource?.Cast<object>();
            if (items is null) return;
            if (view.IsGroupingEnabled)
                items = items.SelectMany(i => (i as ICollection)?.Cast<object>());

            // The sequence is lazy, so Contains, Count, First and Last each enumerate the source
            // again.
            if (items.Contains(newValue))
            {
                var animate = items.Count() <= SCROLL_TO_END_ANIMATE_THRESHOLD;
                // Matching uses reference equality on object. The first item is placed at End and
                // the last at Start; with 25 items, neither scroll is animated.
                if (items.First() == newValue) 
                    view.ScrollTo(newValue, ScrollToPosition.End, animate);
                else if (items.Last() == newValue)
                    view.ScrollTo(newValue, ScrollToPosition.Start, animate);
                else
                    view.ScrollTo(newValue, ScrollToPosition.MakeVisible, true);
            }
            else if (behavior.ScrollToTopOnNull && view.ItemsSource != null)
            {
                // Only the first top-level entry of ItemsSource is used, without animation; an
                // empty source does nothing.
                var enumerator = view.ItemsSource.GetEnumerator();
                if (enumerator.MoveNext()) view.ScrollTo(enumerator.Current, ScrollToPosition.End, false);
            }
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            AssociatedObject = bindable;

            // Copied now and on each change so that ScrollToItem bindings resolve against the
            // list's context.
            if (bindable.BindingContext != null) BindingContext = bindable.BindingContext;

            bindable.BindingContextChanged += OnBindingContextChanged;
            base.OnAttachedTo(bindable);
        }

        private void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            // Unsubscribing stops a detached behavior from following the list's context.
            bindable.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }
    }
}
