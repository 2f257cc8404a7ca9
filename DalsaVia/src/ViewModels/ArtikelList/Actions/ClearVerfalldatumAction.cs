using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class ClearVerfalldatumAction : ArtikelListAction
    {
        private string _verfalldatumEingabeBefore;
        private int? _verfalldatumMonatBefore;
        private int? _verfalldatumJahrBefore;

        public ClearVerfalldatumAction(ArtikelListViewModel viewModel) : base(viewModel)
        {
        }

        protected override Task<bool> ExecuteAction()
        {
            var currentPos = VM.CurrentPosition;

            if (currentPos == null || !VM.CanEnterVerfalldatum)
            {
                return Task.FromResult(false);
            }

            // Any one of typed text, month or year being set is enough to clear all three.
            if (currentPos.VerfalldatumMonat != null ||
                currentPos.VerfalldatumJahr != null ||
                !string.IsNullOrEmpty(currentPos.VerfalldatumEingabe))
            {
                VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;

                _verfalldatumEingabeBefore = currentPos.VerfalldatumEingabe;
                _verfalldatumMonatBefore = currentPos.VerfalldatumMonat;
                _verfalldatumJahrBefore = currentPos.VerfalldatumJahr;

                currentPos.VerfalldatumEingabe = "";
                currentPos.VerfalldatumMonat = null;
                currentPos.VerfalldatumJahr = null;
                // Zero is the picker value for no selection, the same fallback Undo uses for a
                // null month.
                VM.SelectedMonth = 0;
                VM.SelectedYear = 0;
                VM.IsEnteringVerfalldatum = false;

                return Task.FromResult(true);
            }

            return Task.FromResult(false);
        }

        protected override void UndoAction()
        {
            var position = VM.CurrentPosition;

            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;

            position.VerfalldatumEingabe = _verfalldatumEingabeBefore;
            // Entry mode resumes only if there was typed text to continue editing.
            VM.IsEnteringVerfalldatum = !string.IsNullOrEmpty(_verfalldatumEingabeBefore);
            position.VerfalldatumMonat = _verfalldatumMonatBefore;
            position.VerfalldatumJahr = _verfalldatumJahrBefore;
            VM.SelectedMonth = _verfalldatumMonatBefore ?? 0;
            // SingleOrDefault gives 0 when the saved year is null or not in Years, leaving no year
            // selected.
            VM.SelectedYear = VM.Years.SingleOrDefault(y => y == _verfalldatumJahrBefore);
        }

        public override bool SameAction(Common.Actions.IUndoableAction otherAction)
        {
            return this.GetType() == otherAction?.GetType();
        }
    }
}
