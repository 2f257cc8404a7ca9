/*
 * Lets each action execute successfully only once and be undone only once after that, throwing
 * InvalidOperationException otherwise.
 */
using System;
using System.Threading.Tasks;

namespace DalsaVia.ViewModels.Common.Actions
{
	public abstract class UndoableAction : IUndoableAction
	{
		private bool _undone;
		private bool _executed;

		protected abstract Task<bool> ExecuteAction();
		protected abstract void UndoAction();

		public async Task<bool> Execute()
		{
			if (_executed)
			{
				throw new InvalidOperationException();
			}

			// Stores the result, so a failed run (false) leaves the action free to be executed
			// again and not yet undoable.
			_executed = await ExecuteAction();
			return _executed;
		}

		public void Undo()
		{
			if (!_executed || _undone)
			{
				throw new InvalidOperationException();
			}

			UndoAction();
			_undone = true;
		}

		public virtual bool SameAction(IUndoableAction otherAction)
		{
			return false;
		}
	}
}
