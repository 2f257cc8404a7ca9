/*
 * Handles a scanned DataMatrix code through the hooks of CodeScanAction. Before delegating to the
 * base, it shows the code's expiry date as scan info. It counts the code into the current
 * position's scans, checks expiry periods, and finds or matches the article through the code
 * converted to a Strichcode. A static reference to the latest executed action lets a delayed fade
 * ignore scans that have since been superseded.
 */
using AIT2.Poco.Light.Security;
using DalsaVia.Helper;
using Realms;
using System;
using System.Linq;
using System.Threading.Tasks;
using AIT2.Poco.Light;
using DalsaVia.Persistence;
using Xamarin.Forms;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class DataMatrixCodeScanAction : CodeScanAction
    {
        #region CONSTRUCTORS
        public DataMatrixCodeScanAction(ArtikelListViewModel viewModel, AIT2DataMatrixCodeLightPoco dataMatrixCode, ArtikelChangedAction changedAction, Func<ArtikelListViewModel.ArtikelResult, Task<CustomActionResult>> customAction = null, bool checkCurrentPosition = true) :
            base(viewModel, null, changedAction, customAction, checkCurrentPosition)
        {
            _dataMatrixCode = dataMatrixCode;
        }
        /// <summary>
        /// The latest instance to run ExecuteAction. Delayed callbacks of older scans use it to
        /// detect that they are stale.
        /// </summary>
        static DataMatrixCodeScanAction currentAction;
        #endregion

        #region FIELDS
        private readonly AIT2DataMatrixCodeLightPoco _dataMatrixCode;
        #endregion

        #region EXECUTION
        protected override Task<bool> ExecuteAction()
        {
            currentAction = this;
            if (_dataMatrixCode.Verfalldatum.HasValue)
            {
                // With a day tag the date shows as dd.MM.yyyy; otherwise only month and year show,
                // as MM.yyyy.
                var verfalldatum = _dataMatrixCode.HasVerfalldatumTag ? _dataMatrixCode.Verfalldatum.Value.ToString("dd.MM.yyyy") : _dataMatrixCode.Verfalldatum.Value.ToString("MM.yyyy");
                VM.VerfalldatumDataMatrixCode = verfalldatum ?? "";
                VM.FadeScanInfo = false;
                VM.IsShowingScanInfo = true;
            }
            else
            {
                VM.IsShowingScanInfo = false;
            }
            return base.ExecuteAction();
        }

        protected override ScanViewModel AddCode()
        {
            // A code counts as the same scan only if all six fields match. AddCode keeps one entry
            // per such code, and SingleOrDefault would throw if two were present.
            var scan = VM.CurrentPosition.ScannedCodes.SingleOrDefault(s =>
                s.DataMatrixCode != null && s.DataMatrixCode.GTIN == _dataMatrixCode.GTIN &&
                s.DataMatrixCode.PPN == _dataMatrixCode.PPN && s.DataMatrixCode.Seriennummer == _dataMatrixCode.Seriennummer &&
                s.DataMatrixCode.Chargenbezeichnung == _dataMatrixCode.Chargenbezeichnung && s.DataMatrixCode.Verfalldatum == _dataMatrixCode.Verfalldatum && s.DataMatrixCode.HasVerfalldatumTag == _dataMatrixCode.HasVerfalldatumTag);
            if (scan != null)
            {
                // A repeated scan of an identical code raises its count instead of adding a row.
                scan.Anzahl += 1;
            }
            else
            {
                scan = new ScanViewModel(_dataMatrixCode, 1);
                VM.CurrentPosition.ScannedCodes.Add(scan);
            }
            return scan;
        }

        protected override async Task CheckCode()
        {
            await CheckVerfallfristen();
        }

        private async Task CheckVerfallfristen()
        {
            if (_dataMatrixCode.Verfalldatum.HasValue)
            {
                var hasWarnings = await VM.CheckVerfallfristen(_dataMatrixCode.Verfalldatum, _dataMatrixCode.HasVerfalldatumTag);
                if (hasWarnings)
                {
                    // Read before the delay to choose its length: 5000 ms if the article was
                    // blinking, 3000 ms otherwise.
                    var blinking = VM.IsArtikelBlinking;
                    // Not awaited, so CheckCode completes without waiting for the fade.
                    Task.Run(async () =>
                    {
                        await Task.Delay(blinking ? 5000 : 3000); // Display until verfallfrist blinks again
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Runs on the UI thread and fades only if the info is still shown and
                            // no newer DataMatrix scan has executed. A second scan within the
                            // delay makes this callback do nothing.
                            if (VM.IsShowingScanInfo && this == currentAction) { VM.FadeScanInfo = true; }
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Compares the converted Code with the Strichcodes of the position's article, or with the
        /// position's own Strichcode when it has no article.
        /// </summary>
        protected override bool IsCurrentArtikel()
        {
            if (VM.CurrentPosition == null)
            {
                return false;
            }
            var code = _dataMatrixCode.ToStrichcode();
            if (VM.CurrentPosition.Artikel != null)
            {
                return VM.CurrentPosition.Artikel.Strichcodes.Any(s => s.Code == code.Code);
            }
            return VM.CurrentPosition.Strichcode.Code == code.Code;
        }

        protected override Task<ArtikelListViewModel.ArtikelResult> FindArtikel()
        {
            return VM.FindArtikel(_dataMatrixCode.ToStrichcode());
        }
        #endregion
    }
}
