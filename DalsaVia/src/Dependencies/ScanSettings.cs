/*
 * Holds the scan mode that is passed to IBarcodeScanner.ChangeSettings.
 */
using DalsaVia.Dependencies;

namespace DalsaVia.Dependencies
{
    public class ScanSettings
    {
        public ScanMode Mode { get; set; }
    }
}
