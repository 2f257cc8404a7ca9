using System.Threading.Tasks;
using Xamarin.Forms;

namespace DalsaVia.Resources.TriggerActions
{
    /// <summary>
    /// Fades a view to FadeTo. A view faded out (FadeTo 0) may be hidden or taken out of its
    /// layout afterwards; fading in shows it first.
    /// </summary>
    public class FadeTriggerAction : TriggerAction<VisualElement>
    {
        public double FadeTo { get; set; }
        public uint FadeSpeed { get; set; } = 250;
        public Easing FadeEasing { get; set; } = Easing.Linear;
        public int Delay { get; set; }
        public bool HideWhenGone { get; set; }
        public bool RemoveWhenGone { get; set; }

        protected override async void Invoke(VisualElement sender)
        {
            if (Delay > 0)
                await Task.Delay(Delay);
            if (FadeTo > 0)
                sender.IsVisible = true;
            await sender.FadeTo(FadeTo, FadeSpeed, FadeEasing ?? Easing.Linear);
            if (FadeTo == 0 && (HideWhenGone || RemoveWhenGone))
                sender.IsVisible = false;
            if (FadeTo == 0 && RemoveWhenGone && sender.Parent is Layout<View> layout && sender is View view)
                layout.Children.Remove(view);
        }
    }
}
