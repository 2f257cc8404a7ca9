/*
 * Scanner operating modes carried by ScanSettings.
 */
namespace DalsaVia.Dependencies
{
    public enum ScanMode
    {
        DEFAULT,
        WIFI
    }
}
