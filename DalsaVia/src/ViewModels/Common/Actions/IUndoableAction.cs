/*
 * Declares an action with a bool-returning async Execute, a synchronous Undo and a sameness check.
 */
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.Common.Actions
{
  public interface IUndoableAction
  {
    Task<bool> Execute();
    void Undo();
    bool SameAction(IUndoableAction undoableAction);
  }
}
