/*
 * Base for undoable article-list actions: keeps the view model that each subclass reads and
 * changes through VM.
 */
namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public abstract class ArtikelListAction : Common.Actions.UndoableAction
    {
        protected ArtikelListViewModel VM { get; private set; }

        public ArtikelListAction(ArtikelListViewModel viewModel)
        {
            VM = viewModel;
        }
    }
}
