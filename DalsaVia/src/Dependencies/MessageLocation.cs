/*
 * Where IBarcodeScanner.ShowErrorMessage places its message on screen.
 */
namespace DalsaVia.Dependencies
{
    public enum MessageLocation
    {
        CENTER,
        BOTTOM,
        TOP
    }
}
