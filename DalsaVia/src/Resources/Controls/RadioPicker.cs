using Xamarin.Forms;

namespace DalsaVia.Resources.Controls
{
    /// <summary>
    /// A picker for a few fixed options (Items, SelectedIndex, Title); the platform may show them as radio buttons.
    /// </summary>
    public class RadioPicker : Picker
    {
    }
}
