/*
 * Sets the expiry month of the current position from a month picked in the list and discards
 * partially typed digits. Undo restores the previous month, buffer and missing flag. The year is
 * left unchanged.
 */
using DalsaVia.ViewModels.Common.Actions;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class SelectVerfalldatumMonatAction : ArtikelListAction
    {
        #region CONSTRUCTORS
        public SelectVerfalldatumMonatAction(ArtikelListViewModel viewModel, int monat) : base(viewModel)
        {
            _monat = monat;
        }
        #endregion

        #region FIELDS
        private readonly int _monat;
        private string _eingabeBefore;
        private int? _monatBefore;
        private bool _missingBefore;
        #endregion

        #region EXECUTION
        protected override Task<bool> ExecuteAction()
        {
            // Refused when there is no position or expiry entry is not possible.
            if (VM.CurrentPosition == null || !VM.CanEnterVerfalldatum)
            {
                return Task.FromResult(false);
            }
            // Saved only after the check passes, so undo restores exactly what this action
            // overwrote.
            _monatBefore = VM.CurrentPosition.VerfalldatumMonat;
            _eingabeBefore = VM.CurrentPosition.VerfalldatumEingabe;
            _missingBefore = VM.IsVerfalldatumMissing;
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;
            VM.CurrentPosition.VerfalldatumMonat = _monat;
            VM.CurrentPosition.VerfalldatumEingabe = "";
            VM.SelectedMonth = _monat;
            // The missing flag is cleared only when a year is already selected (non-zero).
            if (VM.SelectedYear != 0)
            {
                VM.IsVerfalldatumMissing = false;
            }
            VM.IsEnteringVerfalldatum = false;
            return Task.FromResult(true);
        }

        protected override void UndoAction()
        {
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;
            VM.CurrentPosition.VerfalldatumMonat = _monatBefore;
            VM.CurrentPosition.VerfalldatumEingabe = _eingabeBefore;
            // Typing counts as active again only if the restored buffer is non-empty.
            VM.IsEnteringVerfalldatum = !string.IsNullOrEmpty(_eingabeBefore);
            // Without a previous month the selection falls back to 0.
            VM.SelectedMonth = _monatBefore ?? 0;
            VM.IsVerfalldatumMissing = _missingBefore;
        }

        public override bool SameAction(IUndoableAction otherAction)
        {
            // Equal only for the same type and month. The && makes the cast run only after the
            // type check.
            return GetType() == otherAction?.GetType() && _monat == ((SelectVerfalldatumMonatAction)otherAction)._monat;
        }
        #endregion
    }
}
