// Stands in for the terminal's barcode SDK (com.ralraria.bhtsdk.barcode, bound as
// Com.Ralraria.Bhtsdk.Barcode): a manager with one scanner that an app claims; what the host hands
// the device's scanner (AndroidStandIn.Host.Scan) reaches the claiming scanner's data listeners on
// the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content;
using AndroidStandIn;

namespace Com.Ralraria.Bhtsdk.Barcode
{
    public class BarcodeException_ : Java.Lang.Exception
    {
        public BarcodeException_(ErrorCode_ errorCode) : base(errorCode.Name())
        {
            ErrorCode = errorCode;
        }

        public virtual ErrorCode_ ErrorCode { get; }

        public sealed class ErrorCode_ : Java.Lang.Enum
        {
            private ErrorCode_(string name, int ordinal) : base(name, ordinal)
            {
            }

            /// <summary>
            /// The device has no scanner (or no scanner service).
            /// </summary>
            public static ErrorCode_ NotSupported { get; } = new ErrorCode_("NOT_SUPPORTED", 0);

            /// <summary>
            /// The scanner is not claimed by this app.
            /// </summary>
            public static ErrorCode_ IllegalState { get; } = new ErrorCode_("ILLEGAL_STATE", 1);
        }
    }

    public class BarcodeManager_ : Java.Lang.Object
    {
        private BarcodeManager_()
        {
            BarcodeScanners = new List<BarcodeScanner_> { new BarcodeScanner_() };
        }

        public IList<BarcodeScanner_> BarcodeScanners { get; }

        /// <summary>
        /// Connects to the scanner service; the listener gets the manager later on the main thread.
        /// </summary>
        public static void Create(Context context, IBarcodeManagerListener_ listener)
        {
            if (!Host.HasScanner)
                throw new BarcodeException_(BarcodeException_.ErrorCode_.NotSupported);
            var manager = new BarcodeManager_();
            Host.Post(() => listener.OnBarcodeManagerCreated(manager));
        }

        public interface IBarcodeManagerListener_
        {
            void OnBarcodeManagerCreated(BarcodeManager_ manager);
        }
    }

    public class BarcodeScanner_ : Java.Lang.Object
    {
        private readonly List<IBarcodeDataListener_> _listeners = new List<IBarcodeDataListener_>();

        internal BarcodeScanner_()
        {
        }

        public bool IsClaimed => BarcodeDevice.IsClaimedBy(this);

        public void AddDataListener(IBarcodeDataListener_ listener)
        {
            lock (_listeners) _listeners.Add(listener);
        }

        /// <summary>
        /// Opens the scanner for this app; a claim by another scanner object ends.
        /// </summary>
        public void Claim()
        {
            BarcodeDevice.Claim(this);
        }

        public void Close()
        {
            BarcodeDevice.Release(this);
        }

        /// <summary>
        /// The software trigger: while pressed, the scanner reads (the host's codes arrive whether or
        /// not it is pressed, as from the hardware trigger).
        /// </summary>
        public void PressSoftwareTrigger(bool on)
        {
            if (!IsClaimed)
                throw new BarcodeException_(BarcodeException_.ErrorCode_.IllegalState);
            BarcodeDevice.TriggerPressed = on;
        }

        internal void Deliver(BarcodeDataReceivedEvent_ dataReceivedEvent)
        {
            List<IBarcodeDataListener_> listeners;
            lock (_listeners) listeners = _listeners.ToList();
            foreach (var listener in listeners)
                listener.OnBarcodeDataReceived(dataReceivedEvent);
        }

        public interface IBarcodeDataListener_
        {
            void OnBarcodeDataReceived(BarcodeDataReceivedEvent_ dataReceivedEvent);
        }
    }

    public class BarcodeDataReceivedEvent_ : Java.Lang.Object
    {
        internal BarcodeDataReceivedEvent_(IList<BarcodeData_> barcodeData)
        {
            BarcodeData = barcodeData;
        }

        public IList<BarcodeData_> BarcodeData { get; }

        public class BarcodeData_ : Java.Lang.Object
        {
            internal BarcodeData_(string data, string symbology)
            {
                Data = data;
                Symbology = symbology;
            }

            public string Data { get; }

            /// <summary>
            /// One of AndroidStandIn.BarcodeDevice.Symbologies.
            /// </summary>
            public string Symbology { get; }
        }
    }
}

namespace AndroidStandIn
{
    using Com.Ralraria.Bhtsdk.Barcode;

    /// <summary>
    /// The device's one scanner: which scanner object holds it, and the codes the host hands it.
    /// </summary>
    public static class BarcodeDevice
    {
        public static readonly IReadOnlyList<string> Symbologies = new[] { "EAN13", "EAN8", "UPCA", "UPCE", "CODE39", "CODE128", "QR", "DATAMATRIX" };

        private static readonly object Gate = new object();
        private static BarcodeScanner_ _claimedBy;

        public static bool TriggerPressed { get; internal set; }

        public static bool IsClaimed
        {
            get { lock (Gate) return _claimedBy != null; }
        }

        internal static bool IsClaimedBy(BarcodeScanner_ scanner)
        {
            lock (Gate) return _claimedBy == scanner;
        }

        internal static void Claim(BarcodeScanner_ scanner)
        {
            lock (Gate) _claimedBy = scanner;
        }

        internal static void Release(BarcodeScanner_ scanner)
        {
            lock (Gate)
            {
                if (_claimedBy == scanner)
                {
                    _claimedBy = null;
                    TriggerPressed = false;
                }
            }
        }

        /// <summary>
        /// Reads a code; false when no app holds the scanner (nothing is read then).
        /// </summary>
        internal static bool Read(string data, string symbology)
        {
            symbology = symbology?.ToUpperInvariant() ?? Guess(data);
            if (!Symbologies.Contains(symbology))
                throw new ArgumentException("Unknown symbology: " + symbology, nameof(symbology));
            BarcodeScanner_ scanner;
            lock (Gate) scanner = _claimedBy;
            if (scanner == null)
                return false;
            var dataReceivedEvent = new BarcodeDataReceivedEvent_(new List<BarcodeDataReceivedEvent_.BarcodeData_> { new BarcodeDataReceivedEvent_.BarcodeData_(data, symbology) });
            Host.Post(() => scanner.Deliver(dataReceivedEvent));
            return true;
        }

        /// <summary>
        /// Data matrix for GS1/IFA element strings, EAN/UPC for digits with a valid check digit,
        /// Code 39 for its character set, QR for anything else.
        /// </summary>
        public static string Guess(string data)
        {
            if (data.StartsWith("[)>") || data.IndexOf('\u001d') >= 0 || Regex.IsMatch(data, @"^(\(01\)|01)\d{14}.+"))
                return "DATAMATRIX";
            if (Regex.IsMatch(data, @"^\d+$") && HasGtinCheckDigit(data))
            {
                switch (data.Length)
                {
                    case 13: return "EAN13";
                    case 12: return "UPCA";
                    case 8: return "EAN8";
                }
            }
            return Regex.IsMatch(data, @"^[0-9A-Z\-. $/+%]+$") ? "CODE39" : "QR";
        }

        private static bool HasGtinCheckDigit(string digits)
        {
            int sum = 0;
            for (int i = digits.Length - 2, weight = 3; i >= 0; i--, weight = 4 - weight)
                sum += (digits[i] - '0') * weight;
            return (10 - sum % 10) % 10 == digits[digits.Length - 1] - '0';
        }
    }
}
