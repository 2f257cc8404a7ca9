/*
 * Checks one key press of an expiry entry typed as up to four characters (MMYY). Only on success
 * does it write the buffer, month and year to the current position and the view model's
 * selections. A null digit completes a single typed digit into a two-digit month. The year must
 * lie between the current year and VERFALLDATUM_MAX_YEARS later and must appear in VM.Years. Undo
 * restores the values saved on the successful path.
 */
using DalsaVia.ViewModels.Common.Actions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class EnterVerfalldatumAction : ArtikelListAction
    {
        #region CONSTRUCTORS
        public EnterVerfalldatumAction(ArtikelListViewModel viewModel, int? digit) : base(viewModel)
        {
            _digit = digit;
        }
        #endregion

        #region FIELDS
        private readonly int? _digit;

        /// <summary>
        /// Saved only when the input is valid, so UndoAction restores what a successful execution
        /// changed.
        /// </summary>
        private string _eingabeVorher;
        private int? _verfalldatumMonatVorher;
        private int? _verfalldatumJahrVorher;
        private bool _isVerfalldatumMissingVorher;
        #endregion

        #region COMMAND EXECUTION
        protected override Task<bool> ExecuteAction()
        {
            // Appends the digit to the buffer, or starts a new buffer if it already has four
            // characters. A null digit appends nothing.
            var eingabe = VM.CurrentPosition.VerfalldatumEingabe.Length < 4 ? $"{VM.CurrentPosition.VerfalldatumEingabe}{_digit}" : $"{_digit}";
            if (_digit == null)
            {
                // A null digit pads a single typed digit to a month, so "1" becomes "01". An empty
                // buffer or one of two or more characters is refused.
                if (eingabe.Length == 1)
                {
                    eingabe = "0" + eingabe;
                }
                else
                {
                    return Task.FromResult(false);
                }
            }
            var valid = true;
            var month = -1;
            var year = -1;
            // Prüfen ob Monat und Jahr korrekt sind:
            var currentYear = DateTime.Now.Year;
            var limitYear = currentYear + ArtikelListViewModel.VERFALLDATUM_MAX_YEARS;
            // Tens digit of the year; a year ending in 72 gives 7.
            var currentTensDigit = currentYear / 10 % 10;
            var limitTensDigit = limitYear / 10 % 10;
            // A first digit from 2 to 9 can only start a one-digit month, so it is padded and
            // accepted at once. A 0 or 1 stays pending as a partial month.
            if (eingabe.Length == 1 && _digit.HasValue)
            {
                if (_digit != 0 && _digit != 1) // Digits 2-9 can only be a single-digit month
                {
                    eingabe = "0" + _digit; // Pad Left
                    month = _digit.Value;
                }
            }
            else
            {
                // From two characters on, the first two must form a month from 1 to 12, so "13" or
                // "00" fails.
                valid &= int.TryParse(eingabe.Substring(0, 2), out month) && month >= 1 && month <= 12;
            }
            if (eingabe.Length == 3)
            {
                // The third character is the year's tens digit. It must lie between the tens
                // digits of the current and limit years; tens digits 2 and 3 allow only 2 or 3.
                valid &= _digit >= Math.Min(currentTensDigit, limitTensDigit) && _digit <= Math.Max(currentTensDigit, limitTensDigit);
                // Only Tens of Year allowed
            }
            else if (eingabe.Length == 4)
            {
                if (int.TryParse(eingabe.Substring(2, 2), out var year2Digits))
                {
                    var currentYear2Digits = currentYear % 100;
                    var limitYear2Digits = limitYear % 100;
                    // When both years share a century, the two digits must fall between their
                    // two-digit values.
                    if (currentYear2Digits < limitYear2Digits)
                    {
                        valid &= year2Digits >= currentYear2Digits && year2Digits <= limitYear2Digits; // Years are all within this century
                        if (valid)
                        {
                            year = currentYear / 100 * 100 + year2Digits;
                            valid &= VM.Years.Any(y => y == year);
                        }
                    }
                    else
                    {
                        // The range crosses a century. Digits at or above the current year's two
                        // digits belong to this century, lower ones to the limit year's. With
                        // current 97 and limit 03, "99" maps to this century and "01" to the next.
                        valid &= year2Digits >= currentYear2Digits || year2Digits <= limitYear2Digits; // Years are on the different centuries
                        if (valid)
                        {
                            if (year2Digits >= currentYear2Digits)
                            {
                                year = currentYear / 100 * 100 + year2Digits; // Within this century after the first 2 digits
                            }
                            else 
                            {
                                year = limitYear / 100 * 100 + year2Digits; // Within next century after the first 2 digits
                            }
                            valid &= VM.Years.Any(y => y == year);
                        }
                    }
                }
                else
                {
                    valid = false;
                }
            }
            if (valid)
            {
                _eingabeVorher = VM.CurrentPosition.VerfalldatumEingabe;
                _verfalldatumMonatVorher = VM.CurrentPosition.VerfalldatumMonat;
                _verfalldatumJahrVorher = VM.CurrentPosition.VerfalldatumJahr;
                _isVerfalldatumMissingVorher = VM.IsVerfalldatumMissing;
                VM.IsEnteringVerfalldatum = true;
                // A complete four-character entry empties the buffer, so the next digit starts a
                // fresh date.
                VM.CurrentPosition.VerfalldatumEingabe = eingabe.Length == 4 ? "" : eingabe;
                // Month and year stay -1 until determined. A -1 clears the position's value and
                // resets the selection to 0.
                if (month != -1)
                {
                    VM.CurrentPosition.VerfalldatumMonat = month;
                    VM.SelectedMonth = month;
                }
                else
                {
                    VM.CurrentPosition.VerfalldatumMonat = null;
                    VM.SelectedMonth = 0;
                }
                if (year != -1)
                {
                    VM.CurrentPosition.VerfalldatumJahr = year;
                    // Single expects exactly one matching entry in Years; the Any check above
                    // ensures at least one.
                    VM.SelectedYear = VM.Years.Single(y => y == year);
                    // A valid year completes the date, so entry ends and the missing flag is
                    // cleared.
                    VM.IsEnteringVerfalldatum = false;
                    VM.IsVerfalldatumMissing = false;
                }
                else
                {
                    VM.CurrentPosition.VerfalldatumJahr = null;
                    VM.SelectedYear = 0;
                }
            }
            return Task.FromResult(valid);
        }

        protected override void UndoAction()
        {
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;
            // Entry counts as active again only if the restored buffer held partial input.
            VM.IsEnteringVerfalldatum = !string.IsNullOrEmpty(_eingabeVorher);
            VM.CurrentPosition.VerfalldatumEingabe = _eingabeVorher;
            VM.CurrentPosition.VerfalldatumMonat = _verfalldatumMonatVorher;
            VM.CurrentPosition.VerfalldatumJahr = _verfalldatumJahrVorher;
            VM.SelectedMonth = _verfalldatumMonatVorher ?? 0;
            // With no previous year nothing matches, and SelectedYear falls back to the element
            // type's default.
            VM.SelectedYear = VM.Years.FirstOrDefault(y => y == _verfalldatumJahrVorher);
            VM.IsVerfalldatumMissing = _isVerfalldatumMissingVorher;
        }
        #endregion
    }
}
