/*
 * Handles one scanned code against the article list and can reverse it. If a special action is
 * given, Execute and Undo just forward to it. If the scan matches the current article and checking
 * is enabled, the code is added to that position and its quantity goes up by one. Otherwise the
 * current position is committed, the article is looked up, and a new position is added, an
 * existing one is moved, or a callback decides. Fields record the created position, the touched
 * entry and the previous quantity, so UndoAction reverses exactly the path taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalsaVia.ViewModels.Common.Actions;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public abstract class CodeScanAction : ArtikelListAction
    {
        /// <summary>
        /// Chooses how a scan of an article other than the current one is handled.
        /// </summary>
        public enum ArtikelChangedAction
        {
            CommitAndAdd,
            UpdateAndReorder,
            Custom
        }

        /// <summary>
        /// Result of the custom callback: add a new position, switch to an existing position that
        /// is now current, or stop.
        /// </summary>
        public enum CustomActionResult
        {
            AddPosition,
            ChangedToPosition,
            Aborted
        }

        /// <summary>
        /// Set only when this action created a position, so Undo deletes it instead of reverting
        /// counts.
        /// </summary>
        private ArtikelPositionViewModel _positionAdded;
        /// <summary>
        /// The scan entry that AddCode created or incremented. Undo removes it or lowers its
        /// Anzahl.
        /// </summary>
        private ScanViewModel _entryAddedOrChanged;
        private int _mengeBefore;
        private bool _mengeSetBefore;
        /// <summary>
        /// True when Execute rolled back a committed quantity, so Undo must redo that commit.
        /// </summary>
        private bool _undoneCommitMenge = false;

        private IUndoableAction _specialAction;
        private ArtikelChangedAction _changedAction;
        private Func<ArtikelListViewModel.ArtikelResult, Task<CustomActionResult>> _customAction;      
        /// <summary>
        /// When false, a scan of the current article goes through the changed-article path.
        /// </summary>
        private bool _checkCurrentPosition;

        protected abstract bool IsCurrentArtikel();
        protected abstract Task<ArtikelListViewModel.ArtikelResult> FindArtikel();
        protected abstract ScanViewModel AddCode();

        public CodeScanAction(ArtikelListViewModel viewModel, IUndoableAction specialAction, ArtikelChangedAction changedAction, Func<ArtikelListViewModel.ArtikelResult, Task<CustomActionResult>> customAction, bool checkCurrentPosition) : base(viewModel)
        {
            _specialAction = specialAction;
            _changedAction = changedAction;
            _customAction = customAction;
            _checkCurrentPosition = checkCurrentPosition;
        }

        protected virtual IUndoableAction HandleSpecialCode()
        {
            return null;
        }

        /// <summary>
        /// Runs after AddCode on every non-special path. By default it does nothing.
        /// </summary>
        protected virtual Task CheckCode()
        {
            return Task.CompletedTask;
        }

        protected async override Task<bool> ExecuteAction()
        {
            if (_specialAction != null)
            {
                return await _specialAction.Execute();
            }
            else if (IsCurrentArtikel() && _checkCurrentPosition)
            {
                _mengeBefore = VM.CurrentPosition.Menge;
                _mengeSetBefore = VM.CurrentPosition.IsMengeSet;

                // Refuses the scan once the scanned counts add up to 9999 (Math.Pow(10, 4) - 1). A
                // sum of 9998 still passes and becomes 9999.
                if (VM.CurrentPosition.ScannedCodes.Sum(s => s.Anzahl) >= Math.Pow(10, 4) - 1)
                {
                    return false;
                }

                // After a rolled-back commit, the count restarts from the scanned total. For
                // example, counts 2 and 3 give 5, then 6 after this scan.
                if (VM.UndoCommitMenge())
                {
                    VM.CurrentPosition.Menge = VM.CurrentPosition.ScannedCodes.Sum(s => s.Anzahl);
                    _undoneCommitMenge = true;
                }

                _entryAddedOrChanged = AddCode();
                VM.CurrentPosition.Menge++;
                VM.CurrentPosition.IsMengeSet = true;

                // Once any barcode entry exists, the keyboard moves on to expiry input, if
                // switching is allowed.
                if (VM.CurrentPosition.ScannedCodes.Any(s => s.Strichcode != null) && VM.CanSwitchKeyboardMode)
                {
                    VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;
                }

                await CheckCode();
            }
            else
            {
                // A new position has no earlier quantity, so Undo starts from zero unless a branch
                // below saves one.
                _mengeSetBefore = false;
                _mengeBefore = 0;

                switch (_changedAction)
                {
                    case ArtikelChangedAction.CommitAndAdd:
                        // The current position must be committed before switching. A failed commit
                        // returns false with nothing changed.
                        if (VM.CurrentPosition != null && !await VM.CommitCurrentPosition())
                        {
                            // Fehler bei Commit
                            return false;
                        }

                        var artikelResult = await FindArtikel();
                        if (artikelResult == null)
                        {
                            return false;
                        }

                        // Checked before AddPosition, because inserting the new position would
                        // always make this true.
                        bool scannedAgain = VM.Positionen.Any(p => p.HasSameID(artikelResult));

                        AddPosition(artikelResult);

                        _entryAddedOrChanged = AddCode();

                        await CheckCode();

                        if (scannedAgain)
                        {
                            await VM.OnArtikelScannedAgain(artikelResult);
                        }
                        else
                        {
                            await VM.OnArtikelScannedFirstTime(artikelResult);
                        }

                        break;

                    case ArtikelChangedAction.UpdateAndReorder:
                        if (VM.CurrentPosition != null && !await VM.CommitCurrentPosition())
                        {
                            // Fehler bei Commit
                            return false;
                        }

                        var _result = await FindArtikel();
                        if (_result == null)
                        {
                            return false;
                        }

                        // An existing position for the article gets the fresh article data and a
                        // new timestamp. It is re-sorted by removing and re-inserting it and
                        // becomes current, so no duplicate position is added.
                        ArtikelPositionViewModel posOld = VM.Positionen.Where(p => p.HasSameID(_result)).FirstOrDefault();
                        if (posOld != null)
                        {
                            posOld.Artikel = _result.Artikel;
                            posOld.UpdateTimestamp();
                            _mengeBefore = posOld.Menge;
                            _mengeSetBefore = posOld.IsMengeSet;
                            // IsShowingScanInfo is saved around the CurrentPosition change and
                            // written back, so the setting survives the switch.
                            bool isShowingScanInfo = VM.IsShowingScanInfo;
                            VM.Positionen.Remove(posOld);
                            Helper.Helper.AddSorted(VM.Positionen, posOld);
                            VM.CurrentPosition = posOld;
                            VM.IsShowingScanInfo = isShowingScanInfo;
                        }
                        else
                        {
                            AddPosition(_result);
                        }

                        _entryAddedOrChanged = AddCode();

                        await CheckCode();

                        if (posOld != null)
                        {
                            await VM.OnArtikelScannedAgain(_result);
                        }
                        else
                        {
                            await VM.OnArtikelScannedFirstTime(_result);
                        }

                        break;

                    case ArtikelChangedAction.Custom:

                        var result = await FindArtikel();
                        if (result == null)
                        {
                            return false;
                        }

                        // The callback receives the found article and decides the outcome.
                        CustomActionResult customResult = await _customAction?.Invoke(result);
                        switch (customResult)
                        {
                            case CustomActionResult.AddPosition:
                                scannedAgain = VM.Positionen.Any(p => p.HasSameID(result));
                                AddPosition(result);
                                _entryAddedOrChanged = AddCode();
                                await CheckCode();
                                if (scannedAgain)
                                {
                                    await VM.OnArtikelScannedAgain(result);
                                }
                                else
                                {
                                    await VM.OnArtikelScannedFirstTime(result);
                                }
                                break;

                            case CustomActionResult.ChangedToPosition:
                                // The callback made an existing position current. Its quantity is
                                // saved so Undo reverts only this code.
                                _mengeBefore = VM.CurrentPosition.Menge;
                                _mengeSetBefore = VM.CurrentPosition.IsMengeSet;
                                _entryAddedOrChanged = AddCode();
                                await CheckCode();
                                break;

                            case CustomActionResult.Aborted:
                                return false;

                            default:
                                // Any value outside the three enum members is treated as a
                                // programming error.
                                throw new InvalidOperationException();
                        }
                        break;
                }
            }

            // Every path that reached here with a scan entry stamps it with the scan time and
            // marks the position's quantity as set.
            if (_entryAddedOrChanged != null)
            {
                _entryAddedOrChanged.TimestampLastScan = DateTime.Now;
                VM.CurrentPosition.IsMengeSet = true;
            }

            return true;
        }

        private void AddPosition(ArtikelListViewModel.ArtikelResult artikelResult)
        {
            // UpdateAndReorder positions sort by timestamp and all others by entry order. A new
            // position starts at quantity 1.
            _positionAdded = new ArtikelPositionViewModel(artikelResult.Artikel, artikelResult.Wareneingang, _changedAction == ArtikelChangedAction.UpdateAndReorder ? ArtikelPositionViewModel.SortMode.Timestamp : ArtikelPositionViewModel.SortMode.EntryOrder)
            {
                Strichcode = artikelResult.Strichcode,
                IsOffline = artikelResult.IsOffline,
                Menge = 1
            };
            // Articles from Sichtkontrolle get their Lagerorte shown right away.
            if (artikelResult.Source == ArtikelResult_Source.Sichtkontrolle)
            {
                _positionAdded.IsLagerorteVisible = true;
            }
            // Same save and restore of IsShowingScanInfo as in the reorder branch.
            bool isShowingScanInfo = VM.IsShowingScanInfo;
            VM.CurrentPosition = _positionAdded;
            VM.IsShowingScanInfo = isShowingScanInfo;
            Helper.Helper.AddSorted(VM.Positionen, _positionAdded);
            VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
        }

        protected override void UndoAction()
        {
            // Undo reverses the path Execute took: a created position is deleted outright;
            // otherwise the scan entry and quantity are reverted; otherwise the special action is
            // undone.
            if (_positionAdded != null)
            {
                VM.CurrentPosition = null;
                VM.DeletePosition(_positionAdded);
                VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
            }
            else if (_entryAddedOrChanged != null)
            {                
                // An entry at Anzahl 1 is removed. A higher Anzahl is lowered by the one this scan
                // added.
                if (_entryAddedOrChanged.Anzahl == 1)
                {
                    VM.CurrentPosition.ScannedCodes.Remove(_entryAddedOrChanged);
                }
                else
                {
                    _entryAddedOrChanged.Anzahl--;
                }
                VM.CurrentPosition.Menge = _mengeBefore;
                VM.CurrentPosition.IsMengeSet = _mengeSetBefore;

                // The commit is redone after restoring the quantity, reversing Execute's order.
                if (_undoneCommitMenge)
                {
                    VM.RedoCommitMenge();
                }

                // A quantity of 1 keeps quantity entry. Otherwise barcode entries lead to expiry
                // input and all others to quantity entry.
                if (VM.CurrentPosition.Menge == 1)
                {
                    VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
                }
                else if (VM.CurrentPosition.ScannedCodes.Any(s => s.Strichcode != null))
                {
                    VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_VERFALLDATUM;
                }
                else
                {
                    VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
                }
            }
            else if (_specialAction != null)
            {
                _specialAction.Undo();
            }
        }

        public override bool SameAction(IUndoableAction otherAction)
        {
            // Two scans match only if they are the same subclass and wrap matching special
            // actions, so ordinary scans never count as the same action.
            return this.GetType() == otherAction?.GetType() && _specialAction != null && _specialAction.SameAction((otherAction as CodeScanAction)._specialAction);
        }
    }
}
