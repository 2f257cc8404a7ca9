/*
 * Two input modes for a keyboard control: Menge or Verfalldatum.
 */
namespace DalsaVia.Resources.Controls
{
    public enum KeyboardModes
    {
        Menge,
        Verfalldatum
    }
}
