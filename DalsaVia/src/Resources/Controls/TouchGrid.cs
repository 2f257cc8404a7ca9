using Xamarin.Forms;

namespace DalsaVia.Resources.Controls
{
    /// <summary>
    /// A grid whose platform renderer colours it while it is touched.
    /// </summary>
    public class TouchGrid : Grid
    {
    }
}
