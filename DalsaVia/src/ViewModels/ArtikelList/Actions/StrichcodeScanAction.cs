/*
 * Handles one scanned barcode in the article list. Before the base class is constructed,
 * GetSpecialAction checks whether the code is an expiry-date control code. If so, it passes an
 * undoable action that clears the date or selects a month or year; otherwise it passes null. The
 * overrides give the base how to recognise the current position's article, how to look the article
 * up through the view model, and how to count the scan on the current position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AIT2;
using AIT2.Poco.Light;
using DalsaVia.Helper;
using DalsaVia.ViewModels.Common.Actions;



namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class StrichcodeScanAction : CodeScanAction
    {
        private readonly AIT2StrichcodeLightPoco _strichcode;

        /// <summary>
        /// GetSpecialAction is static and runs as an argument of the base call, before _strichcode
        /// is assigned, which is why it receives the barcode as a parameter.
        /// </summary>
        public StrichcodeScanAction(ArtikelListViewModel viewModel,
                                    AIT2StrichcodeLightPoco strichcode,
                                    bool supportVerfalldaten,
                                    ArtikelChangedAction changedAction,
                                    Func<ArtikelListViewModel.ArtikelResult, Task<CustomActionResult>> customAction = null,
                                    bool checkCurrentPosition = true)
            : base(viewModel, GetSpecialAction(viewModel, strichcode), changedAction, customAction, checkCurrentPosition)
        {
            _strichcode = strichcode;
        }

        // Info Scan Fenster schliessen
        protected override Task<bool> ExecuteAction()
        {
            VM.IsShowingScanInfo = false;
            return base.ExecuteAction();
        }

        protected override bool IsCurrentArtikel()
        {
            // Without a current position, the scan cannot belong to it.
            if (VM.CurrentPosition == null)
            {
                return false;
            }
            var strichcode = _strichcode;
            if (VM.CurrentPosition.Artikel != null)
            {
                // With an article set, the check reuses the shared barcode lookup on a one-element
                // list, so it follows the same matching rules as other article lookups.
                return Helper.Helper.FindArtikelByStrichcode(new List<Persistence.ArtikelEntity> { VM.CurrentPosition.Artikel }, strichcode) != null;
            }
            else
            {
                // A position without an article compares only the stored barcode's Code string;
                // Typ is ignored.
                return VM.CurrentPosition.Strichcode.Code == strichcode.Code;
            }
        }

        protected override Task<ArtikelListViewModel.ArtikelResult> FindArtikel()
        {
            return VM.FindArtikel(_strichcode);
        }

        protected override ScanViewModel AddCode()
        {
            // Entries with a null Strichcode are skipped and matching uses Code only, so scanning
            // one code three times gives a single entry with Anzahl 3. VM.CurrentPosition must be
            // set.
            var scan = VM.CurrentPosition.ScannedCodes.FirstOrDefault(s => s.Strichcode != null && s.Strichcode.Code == _strichcode.Code);
            if (scan == null)
            {
                scan = new ScanViewModel(_strichcode, 1);
                VM.CurrentPosition.ScannedCodes.Add(scan);
            }
            else
            {
                scan.Anzahl++;
            }
            return scan;
        }

        private static IUndoableAction GetSpecialAction(ArtikelListViewModel viewModel, AIT2StrichcodeLightPoco strichcode)
        {
            // Only Code128 codes starting with "$V" are checked here; one that matches none of the
            // three forms falls through and yields no special action.
            if (strichcode.Typ == AIT2StrichcodeEnum.Code128 && strichcode.Code.StartsWith("$V"))
            {
                if (strichcode.Code == "$VL99N")
                {
                    // Only this exact code clears the date.
                    return new ClearVerfalldatumAction(viewModel);
                }
                else if (strichcode.Code.StartsWith("$VM") && strichcode.Code.Length == 6 && int.TryParse(strichcode.Code.Substring(3, 2), out int monat) && monat >= 1 && monat <= 12)
                {
                    // The month form must have exactly six characters, with the two characters at
                    // index 3 parsing to 1 through 12. For example, "$VM07X" gives 7, while
                    // "$VM13X" yields null.
                    return new SelectVerfalldatumMonatAction(viewModel, monat);
                }
                else if (strichcode.Code.StartsWith("$VJ") && strichcode.Code.Length == 8 && int.TryParse(strichcode.Code.Substring(3, 4), out int jahr))
                {
                    // The year form must have exactly eight characters, with four digits from
                    // index 3. For example, "$VJ1234X" passes 1234.
                    return new SelectVerfalldatumJahrAction(viewModel, jahr);
                }
            }
            else if (strichcode.Typ == AIT2StrichcodeEnum.EAN13 && strichcode.Code.StartsWith("26") && strichcode.Code.Length == 13)
            {
                // A 13-digit EAN-13 with prefix 26 chooses month with 261 or year with 262. The
                // nine digits after the prefix are parsed, leaving out the final check digit, and
                // always fit in an int. For example, 2610000000070 gives month 7.
                if (strichcode.Code.StartsWith("261") && int.TryParse(strichcode.Code.Substring(3, 9), out int monat))
                {
                    return new SelectVerfalldatumMonatAction(viewModel, monat);
                }
                else if (strichcode.Code.StartsWith("262") && int.TryParse(strichcode.Code.Substring(3, 9), out int jahr))
                {
                    // A 262 code is parsed the same way and treated as a year.
                    return new SelectVerfalldatumJahrAction(viewModel, jahr);
                }
            }
            // Any other code yields null, so no special action is passed to the base.
            return null;
        }
    }
}
