/*
 * Receives raw scans from the terminal's scanner or from key presses and turns them into typed
 * events for the app. SDK events enter through the public OnCodeScanned, and dummy key presses
 * through DummyScanner.OnKeyPressed. Both reach the private OnCodeScanned, which drops scans while
 * not running, passes QR codes on first, ignores everything else in WIFI mode, parses data matrix
 * codes into fields and maps linear symbologies to barcode types. Start and Initialize may arrive
 * in either order, because a claim needs both _started and a scanner present.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AIT2;
using AIT2.Poco.Light;
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Ralraria.Bhtsdk.Barcode;
using DalsaVia.Dependencies;

namespace DalsaVia.Droid
{
    /// <summary>
    /// The app's scanner over the terminal SDK's scanner, or over the key-driven DummyScanner on a
    /// device without one. All instances share one state, so the instance DependencyService creates
    /// and Instance, which MainActivity feeds, are the same scanner. Start may come before the SDK
    /// has handed over its scanner; the scanner is then opened when it arrives.
    /// </summary>
    public class BarcodeScanner : IBarcodeScanner
    {
        /// <summary>
        /// Group separator and record separator control characters, which split and end the fields
        /// of an IFA data matrix payload.
        /// </summary>
        private const char GS = '\u001d';
        private const char RS = '\u001e';

        /// <summary>
        /// Initialize clears _dummy and InitializeDummy clears _scanner, so after either call only
        /// one of the two is set.
        /// </summary>
        private static BarcodeScanner_ _scanner;
        private static DummyScanner _dummy;
        private static Context _context;
        private static bool _started;
        private static ScanMode _mode;
        /// <summary>
        /// The event backing delegates are static too, so handlers added through any instance
        /// receive the scans routed through Instance.
        /// </summary>
        private static StrichcodeScannedEventHandler _strichcodeScanned;
        private static DataMatrixCodeScannedEventHandler _dataMatrixCodeScanned;
        private static QrCodeScannedEventHandler _qrCodeScanned;

        public static BarcodeScanner Instance { get; } = new BarcodeScanner();

        public event StrichcodeScannedEventHandler StrichcodeScanned { add => _strichcodeScanned += value; remove => _strichcodeScanned -= value; }

        public event DataMatrixCodeScannedEventHandler DataMatrixCodeScanned { add => _dataMatrixCodeScanned += value; remove => _dataMatrixCodeScanned -= value; }

        public event QrCodeScannedEventHandler QrCodeScanned { add => _qrCodeScanned += value; remove => _qrCodeScanned -= value; }

        /// <summary>
        /// With an SDK scanner, running means started and claimed; without one, it means started
        /// with the dummy present; with neither, it is false.
        /// </summary>
        public bool IsRunning => _started && (_scanner?.IsClaimed ?? _dummy != null);

        /// <summary>
        /// Takes over the SDK's scanner, which MainActivity hands over closed.
        /// </summary>
        public void Initialize(BarcodeScanner_ scanner, Context context)
        {
            // A different scanner replaces the old one, and the old one is closed first so it is
            // not left claimed; the same object handed over twice is kept as it is.
            if (_scanner != null && _scanner != scanner)
                _scanner.Close();
            _scanner = scanner;
            _context = context;
            _dummy = null;
            // If Start already ran before the scanner arrived, the claim happens here, which is
            // what lets Start come first.
            if (_started)
                Claim();
        }

        public static DummyScanner InitializeDummy(Context context)
        {
            _context = context;
            _scanner = null;
            // Returns the dummy so the caller can forward key presses to it; _started is left
            // unchanged.
            return _dummy = new DummyScanner();
        }

        public Task Start()
        {
            _started = true;
            // Without an SDK scanner only the flag is set; Initialize claims later, and the dummy
            // needs no claim.
            if (_scanner != null)
                Claim();
            return Task.CompletedTask;
        }

        public void Stop()
        {
            _started = false;
            // Only a claimed scanner is closed; the reference is kept so a later Start can claim
            // it again.
            if (_scanner?.IsClaimed == true)
                _scanner.Close();
        }

        public void ChangeSettings(ScanSettings scanSettings)
        {
            // Only the mode is kept; OnCodeScanned reads it on every scan.
            _mode = scanSettings.Mode;
        }

        public void ScanButtonDown()
        {
            PressTrigger(true);
        }

        public void ScanButtonUp()
        {
            PressTrigger(false);
        }

        public void ShowErrorMessage(string message, MessageLocation location)
        {
            var toast = Toast.MakeText(_context, message, ToastLength.Long);
            // TOP maps to the top, BOTTOM to the bottom and any other location to the center.
            toast.SetGravity(location == MessageLocation.TOP ? GravityFlags.Top : location == MessageLocation.BOTTOM ? GravityFlags.Bottom : GravityFlags.Center, 0, 0);
            toast.Show();
        }

        public void OnCodeScanned(BarcodeDataReceivedEvent_ dataReceivedEvent)
        {
            // One event can carry several codes; each is handled on its own, in order.
            foreach (var barcodeData in dataReceivedEvent.BarcodeData)
                OnCodeScanned(barcodeData.Data, barcodeData.Symbology);
        }

        private static void Claim()
        {
            try
            {
                _scanner.Claim();
            }
            catch (BarcodeException_ exception)
            {
                // The SDK exception becomes the app's BarcodeException, with its error code in the
                // message and the original kept as inner exception.
                throw new BarcodeException("Der Scanner konnte nicht gestartet werden (Fehlercode: " + exception.ErrorCode + ").", exception);
            }
        }

        private static void PressTrigger(bool on)
        {
            try
            {
                // With only the dummy or no scanner at all, the trigger call is skipped and
                // nothing is thrown.
                _scanner?.PressSoftwareTrigger(on);
            }
            catch (BarcodeException_ exception)
            {
                throw new BarcodeException("Der Scanner ist nicht bereit (Fehlercode: " + exception.ErrorCode + ").", exception);
            }
        }

        /// <summary>
        /// QR codes are passed on as text; on the WLAN page (ScanMode.WIFI) nothing else is read.
        /// </summary>
        private void OnCodeScanned(string data, string symbology)
        {
            // Scans after Stop, or before the scanner is claimed, are dropped without a message.
            if (!IsRunning)
                return;
            // QR is checked before the mode, so QR codes are passed on in every mode, WIFI
            // included.
            if (symbology == "QR")
            {
                _qrCodeScanned?.Invoke(data);
                return;
            }
            if (_mode == ScanMode.WIFI)
                return;
            if (symbology == "DATAMATRIX")
            {
                var dataMatrixCode = ParseDataMatrix(data);
                // A code that yields neither PPN nor GTIN shows an error toast instead of raising
                // the event.
                if (dataMatrixCode == null)
                    ShowErrorMessage("Der DataMatrix-Code konnte nicht gelesen werden.", MessageLocation.CENTER);
                else
                    _dataMatrixCodeScanned?.Invoke(dataMatrixCode);
                return;
            }
            AIT2StrichcodeEnum typ;
            switch (symbology)
            {
                case "EAN13": typ = AIT2StrichcodeEnum.EAN13; break;
                case "EAN8": typ = AIT2StrichcodeEnum.EAN8; break;
                case "UPCA":
                case "UPCE": typ = AIT2StrichcodeEnum.UPC; break;
                case "CODE39": typ = AIT2StrichcodeEnum.Code39; break;
                // Any symbology not listed above gets an error toast and no event.
                default:
                    ShowErrorMessage("Dieser Code wird nicht unterstützt.", MessageLocation.CENTER);
                    return;
            }
            _strichcodeScanned?.Invoke(new AIT2StrichcodeLightPoco { Code = data, Typ = typ });
        }

        /// <summary>
        /// Reads a pharmacy data matrix code in IFA format ("[)>" RS "06", data identifiers 9N PPN,
        /// 8P GTIN, 1T batch, D expiry, S serial) or GS1 format (AIs 01 GTIN, 17 expiry, 10 batch,
        /// 21 serial; also written as "(01)…(17)…"). Null without a PPN or GTIN.
        /// </summary>
        private static AIT2DataMatrixCodeLightPoco ParseDataMatrix(string data)
        {
            // A code starting with the "[)>" header is read as IFA; anything else is read as GS1,
            // with a leading "]d2" stripped first, so "]d201…" is parsed from "01…".
            var fields = data.StartsWith("[)>") ? IfaFields(data) : Gs1Fields(data.StartsWith("]d2") ? data.Substring(3) : data);
            if (fields == null)
                return null;
            var code = new AIT2DataMatrixCodeLightPoco
            {
                PPN = fields.GetValueOrDefault("PPN"),
                GTIN = fields.GetValueOrDefault("GTIN"),
                Chargenbezeichnung = fields.GetValueOrDefault("Charge"),
                Seriennummer = fields.GetValueOrDefault("Serie")
            };
            // An expiry that fails to parse leaves Verfalldatum null and HasVerfalldatumTag false.
            if (fields.TryGetValue("Verfall", out var verfall))
                (code.Verfalldatum, code.HasVerfalldatumTag) = ParseVerfall(verfall);
            return code.PPN != null || code.GTIN != null ? code : null;
        }

        private static Dictionary<string, string> IfaFields(string data)
        {
            var fields = new Dictionary<string, string>();
            // A field is checked against the identifiers in this order, and the first prefix that
            // matches names it; e.g. the field "1TABC" gives Charge "ABC".
            var identifiers = new[] { ("9N", "PPN"), ("8P", "GTIN"), ("1T", "Charge"), ("D", "Verfall"), ("S", "Serie") };
            // The trailing end-of-transmission and RS characters are cut off so the last value is
            // clean; the header field "[)>" RS "06" matches no identifier and is skipped.
            foreach (var field in data.TrimEnd('\u0004', RS).Split(GS))
            {
                foreach (var (id, name) in identifiers)
                {
                    // The first occurrence of each identifier wins; a repeated one matches no
                    // other prefix and is dropped.
                    if (field.StartsWith(id) && !fields.ContainsKey(name))
                    {
                        fields[name] = field.Substring(id.Length);
                        break;
                    }
                }
            }
            return fields;
        }

        private static Dictionary<string, string> Gs1Fields(string data)
        {
            var fields = new Dictionary<string, string>();
            var names = new Dictionary<string, string> { ["01"] = "GTIN", ["17"] = "Verfall", ["10"] = "Charge", ["21"] = "Serie" };
            var pairs = new List<(string Ai, string Value)>();
            // Each AI of 2 to 4 digits in parentheses is followed by the text up to the next "(",
            // e.g. "(10)AB1(21)X" gives (10, AB1) and (21, X).
            if (data.StartsWith("("))
            {
                foreach (Match match in Regex.Matches(data, @"\((\d{2,4})\)([^(]*)"))
                    pairs.Add((match.Groups[1].Value, match.Groups[2].Value));
            }
            else
            {
                int pos = 0;
                while (pos < data.Length)
                {
                    // A GS only ends a variable-length value, so it is stepped over between
                    // fields.
                    if (data[pos] == GS)
                    {
                        pos++;
                        continue;
                    }
                    // Fewer than two characters left cannot hold an AI, so the whole code is
                    // rejected.
                    if (pos + 2 > data.Length)
                        return null;
                    // 01 and 17 have a fixed length; others run to the next GS. 710–714 are national
                    // product numbers (three-digit AIs).
                    string ai = data.Substring(pos, 2);
                    if (ai == "71" && pos + 3 <= data.Length)
                        ai = data.Substring(pos, 3);
                    pos += ai.Length;
                    // E.g. "01" + "12345678901234" + "17251231" + "10AB": 01 takes 14 characters,
                    // 17 takes 6, and 10 runs to the end, giving "AB".
                    int length = ai == "01" ? 14 : ai == "17" ? 6 : (data.IndexOf(GS, pos) < 0 ? data.Length : data.IndexOf(GS, pos)) - pos;
                    // A fixed-length value cut short rejects the whole code rather than returning
                    // part of it.
                    if (pos + length > data.Length)
                        return null;
                    pairs.Add((ai, data.Substring(pos, length)));
                    pos += length;
                }
            }
            foreach (var (ai, value) in pairs)
            {
                // Only the four named AIs are kept; others, such as the three-digit 71x numbers,
                // are stepped over and dropped, and a repeated AI overwrites the earlier value.
                if (names.TryGetValue(ai, out var name))
                    fields[name] = value;
            }
            return fields;
        }

        /// <summary>
        /// YYMMDD; day 00 stands for the month's end and means the code has no day.
        /// </summary>
        private static (DateTime?, bool) ParseVerfall(string yymmdd)
        {
            // NumberStyles.None admits only digits, so signs, spaces or letters give no date.
            if (yymmdd.Length != 6 || !int.TryParse(yymmdd, NumberStyles.None, CultureInfo.InvariantCulture, out _))
                return (null, false);
            // Two-digit years are read as 20YY, e.g. "251231" gives 31 December 2025.
            int year = 2000 + int.Parse(yymmdd.Substring(0, 2)), month = int.Parse(yymmdd.Substring(2, 2)), day = int.Parse(yymmdd.Substring(4, 2));
            if (month < 1 || month > 12)
                return (null, false);
            // E.g. "250200" gives 28 February 2025, with the day flag false.
            if (day == 0)
                return (new DateTime(year, month, DateTime.DaysInMonth(year, month)), false);
            // A day past the month's end, e.g. "250231", gives no date.
            return day <= DateTime.DaysInMonth(year, month) ? (new DateTime(year, month, day), true) : ((DateTime?)null, false);
        }

        /// <summary>
        /// A scanner for devices without one (an emulator): digit keys are collected, the QR key
        /// (286) reads them as a QR code and the barcode key (287) as a barcode (EAN-13/EAN-8 by
        /// length, else Code 39).
        /// </summary>
        public class DummyScanner
        {
            private readonly StringBuilder _digits = new StringBuilder();

            public void OnKeyPressed(Keycode keycode)
            {
                // Num0 to Num9 are consecutive keycodes, so the offset from Num0 is the digit.
                if (keycode >= Keycode.Num0 && keycode <= Keycode.Num9)
                {
                    _digits.Append((char)('0' + (keycode - Keycode.Num0)));
                    return;
                }
                if ((int)keycode != 286 && (int)keycode != 287)
                    return;
                string code = _digits.ToString();
                // The buffer is emptied on either scan key, even when the scan is later dropped.
                _digits.Clear();
                if (code.Length == 0)
                    return;
                // With key 287, 13 digits give EAN13, 8 digits give EAN8 and any other length
                // gives CODE39; key 286 always gives QR.
                string symbology = (int)keycode == 286 ? "QR" : code.Length == 13 ? "EAN13" : code.Length == 8 ? "EAN8" : "CODE39";
                // Routed through Instance, so the same running check, mode and event handlers
                // apply as for SDK scans.
                Instance.OnCodeScanned(code, symbology);
            }
        }
    }
}
