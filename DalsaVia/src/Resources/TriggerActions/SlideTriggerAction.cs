/*
 * Trigger action that moves a view horizontally in or out with TranslateTo, the two enums choosing
 * the side and the direction of travel.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalsaVia.Resources.TriggerActions
{
    public enum SlideDirection
    {
        Left,
        Right
    }

    public enum SlideMode
    {
        SlideIn,
        SlideOut
    }

    /// <summary>
    /// Slides a view in from, or out to, the side given by Direction, over Length milliseconds.
    /// </summary>
    public class SlideTriggerAction : TriggerAction<VisualElement>
    {
        public SlideDirection Direction { get; set; }
        public SlideMode Mode { get; set; }
        public int Delay { get; set; }
        public uint Length { get; set; } = 250;

        protected override async void Invoke(VisualElement sender)
        {
            if (Delay > 0)
                await Task.Delay(Delay);
            // Left gives a negative offset; a view not yet measured (Width 0 or -1) uses 1000
            // instead, e.g. width 320 to the left gives -320.
            double outside = (Direction == SlideDirection.Left ? -1 : 1) * (sender.Width > 0 ? sender.Width : 1000);
            if (Mode == SlideMode.SlideIn)
            {
                // Placed outside before it is shown, so it never flashes at its final place.
                sender.TranslationX = outside;
                sender.IsVisible = true;
                await sender.TranslateTo(0, sender.TranslationY, Length);
            }
            else
            {
                // Slide-out only translates; the view stays visible outside its bounds.
                await sender.TranslateTo(outside, sender.TranslationY, Length);
            }
        }
    }
}
