/*
 * Interfaces and delegates through which a device barcode scanner is started, stopped and
 * configured, and reports what it reads. Results arrive through three events, one per code kind;
 * QR codes come as a raw string, the others as parsed objects.
 */
using AIT2;
using AIT2.Poco.Light;
using AIT2.Poco.Tools;
using System.Threading.Tasks;

namespace DalsaVia.Dependencies
{
    public delegate void StrichcodeScannedEventHandler(AIT2StrichcodeLightPoco data);

    public delegate void DataMatrixCodeScannedEventHandler(AIT2DataMatrixCodeLightPoco data);

    public delegate void QrCodeScannedEventHandler(string data);

    public interface IBarcodeScanner
    {
        /// <summary>
        /// Asynchronous, unlike Stop; IsRunning reports the current state.
        /// </summary>
        Task Start();

        void Stop();

        event StrichcodeScannedEventHandler StrichcodeScanned;

        event DataMatrixCodeScannedEventHandler DataMatrixCodeScanned;

        event QrCodeScannedEventHandler QrCodeScanned;

        bool IsRunning { get; }

        /// <summary>
        /// ScanSettings only carries a ScanMode, so this switches between DEFAULT and WIFI.
        /// </summary>
        void ChangeSettings(ScanSettings scanSettings);

        /// <summary>
        /// Down and up are separate calls, so a caller reports press and release as a pair.
        /// </summary>
        void ScanButtonDown();

        void ScanButtonUp();

        void ShowErrorMessage(string message, MessageLocation location);
    }
}
