/*
 * Sets the expiry year of the current position from a year picked in the list and discards
 * partially typed digits. Undo restores the previous year, typed buffer and missing flag. The
 * month is left as it is.
 */
using DalsaVia.ViewModels.Common.Actions;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class SelectVerfalldatumJahrAction : ArtikelListAction
    {
        #region CONSTRUCTORS
        public SelectVerfalldatumJahrAction(ArtikelListViewModel viewModel, int jahr) : base(viewModel)
        {
            _jahr = jahr;
        }
        #endregion

        #region FIELDS
        private readonly int _jahr;
        private string _eingabeBefore;
        private int? _jahrBefore;
        private bool _missingBefore;
        #endregion

        #region EXECUTION
        protected override Task<bool> ExecuteAction()
        {
            // Refused when there is no position or expiry entry is not possible. It is also
            // refused when the year is not offered in VM.Years.
            if (VM.CurrentPosition == null || !VM.CanEnterVerfalldatum)
            {
                return Task.FromResult(false);
            }
            if(!VM.Years.Any(y => y == _jahr))
            {
                return Task.FromResult(false);
            }
            // Saved only after the checks pass, so undo restores state this action actually
            // changed.
            _jahrBefore = VM.CurrentPosition.VerfalldatumJahr;
            _eingabeBefore = VM.CurrentPosition.VerfalldatumEingabe;
            _missingBefore = VM.IsVerfalldatumMissing;
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;
            VM.CurrentPosition.VerfalldatumJahr = _jahr;
            VM.CurrentPosition.VerfalldatumEingabe = "";
            VM.SelectedYear = VM.Years.Single(y => y == _jahr);
            // The missing flag is cleared only when a month is already selected (non-zero).
            if (VM.SelectedMonth != 0)
            {
                VM.IsVerfalldatumMissing = false;
            }
            VM.IsEnteringVerfalldatum = false;
            return Task.FromResult(true);
        }

        protected override void UndoAction()
        {
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;
            VM.CurrentPosition.VerfalldatumJahr = _jahrBefore;
            VM.CurrentPosition.VerfalldatumEingabe = _eingabeBefore;
            // Typing counts as active again only if the restored buffer held partial input.
            VM.IsEnteringVerfalldatum = !string.IsNullOrEmpty(_eingabeBefore);
            // SingleOrDefault yields the default when there was no previous year.
            VM.SelectedYear = VM.Years.SingleOrDefault(y => y == _jahrBefore);
            VM.IsVerfalldatumMissing = _missingBefore;
        }

        public override bool SameAction(IUndoableAction otherAction)
        {
            // Equal only for the same type and year. The cast runs only after the type check
            // succeeds.
            return GetType() == otherAction?.GetType() && _jahr == ((SelectVerfalldatumJahrAction)otherAction)._jahr;
        }
        #endregion
    }
}
