/*
 * Sets the current position's quantity to zero and switches to quantity entry, keeping the
 * previous quantity and entry state for undo. If a committed quantity is pending, Execute rolls it
 * back first and records that, so Undo can redo the commit after restoring the values.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class ClearMengeAction : ArtikelListAction
    {
        private int _mengeBefore;
        private bool _isEnteringMengeBefore;
        private bool _undoneCommitMenge = false;

        public ClearMengeAction(ArtikelListViewModel viewModel) : base(viewModel)
        {
        }

        protected override Task<bool> ExecuteAction()
        {
            var currentPos = VM.CurrentPosition;
            if (currentPos == null)
            {
                // Clearing needs a selected position, so a null position is treated as a caller
                // error rather than a no-op.
                throw new InvalidOperationException();
            }

            if (currentPos.Menge == 0)
            {
                // nothing to clear - abort
                return Task.FromResult(false);
            }

            _mengeBefore = currentPos.Menge;
            _isEnteringMengeBefore = VM.IsEnteringMenge;

            // After a rolled-back commit, Menge restarts from the scanned total before being
            // zeroed. For example, counts 2 and 3 give 5.
            if (VM.UndoCommitMenge())
            {
                VM.CurrentPosition.Menge = VM.CurrentPosition.ScannedCodes.Sum(s => s.Anzahl);
                _undoneCommitMenge = true;
            }

            currentPos.Menge = 0;
            VM.IsEnteringMenge = true;
            currentPos.IsMengeSet = false;

            return Task.FromResult(true);
        }

        protected override void UndoAction()
        {
            var position = VM.CurrentPosition;
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
            // The quantity captured before the rollback is restored first, and the commit is
            // redone last, reversing Execute's order.
            position.Menge = _mengeBefore;
            VM.IsEnteringMenge = _isEnteringMengeBefore;
            if (_undoneCommitMenge)
            {
                VM.RedoCommitMenge();
            }
        }

        public override bool SameAction(Common.Actions.IUndoableAction otherAction)
        {
            return this.GetType() == otherAction?.GetType();
        }
    }
}
