/*
 * Appends one typed digit to the current position's quantity, or starts a new number when quantity
 * entry is not active. Undo restores the earlier value. If the quantity had already been
 * committed, the first digit undoes that commit through the view model, and undo re-applies it.
 */
using DalsaVia.ViewModels.Common.Actions;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class EnterMengeAction : ArtikelListAction
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Matches the 10^3 bound in ExecuteAction: a Menge of 1000 or more already has four
        /// digits.
        /// </summary>
        public const int MAX_DIGITS = 4;
        public EnterMengeAction(ArtikelListViewModel viewModel, int digit) : base(viewModel)
        {
            _digit = digit;
        }
        #endregion

        #region FIELDS
        private readonly int _digit;
        private int _mengeBefore;
        private bool _isEnteringMengeBefore;
        private bool _undoneCommitMenge;
        #endregion

        #region PROPERTIES
        public bool IsClear { get; private set; }
        #endregion

        #region COMMAND EXECUTION
        protected override Task<bool> ExecuteAction()
        {
            var currentPosition = VM.CurrentPosition;
            // Refuses when there is no position, when a four-digit amount is being typed, or for a
            // leading zero (Menge 0 and digit 0).
            if (currentPosition == null || currentPosition.Menge >= Math.Pow(10, 3) && VM.IsEnteringMenge || currentPosition.Menge == 0 && _digit == 0)
            {
                return Task.FromResult(false);
            }
            _mengeBefore = currentPosition.Menge;
            _isEnteringMengeBefore = VM.IsEnteringMenge;
            // Short-circuiting means UndoCommitMenge is called only when entry was not active.
            if(!VM.IsEnteringMenge && VM.UndoCommitMenge())
            {
                VM.CurrentPosition.Menge = VM.CurrentPosition.ScannedCodes.Sum(s => s.Anzahl);
                _undoneCommitMenge = true;
            }
            if (VM.IsMengeMissing)
            {
                VM.IsMengeBlinking = false;
                VM.IsArtikelBlinking = false;
                VM.IsArtikelError = false;
                VM.IsMengeMissing = false;
            }
            VM.IsShowingScanInfo = false;
            // The first digit replaces the amount and later digits shift it: typing 1, 2, 3 gives
            // 1, 12, 123.
            if (!VM.IsEnteringMenge)
            {
                currentPosition.Menge = _digit;
            }
            else
            {
                currentPosition.Menge = currentPosition.Menge * 10 + _digit;
            }
            // True only when a 0 replaced a non-zero amount outside entry mode.
            IsClear = currentPosition.Menge == 0;
            VM.IsEnteringMenge = true;
            return Task.FromResult(true);
        }

        protected override void UndoAction()
        {
            var currentPosition = VM.CurrentPosition;
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
            currentPosition.Menge = _mengeBefore;
            VM.IsEnteringMenge = _isEnteringMengeBefore;
            if (_undoneCommitMenge)
            {
                // Runs after Menge and the entry flag are restored, so the earlier commit is
                // re-applied on top of them.
                VM.RedoCommitMenge();
            }
        }
        #endregion
    }
}
