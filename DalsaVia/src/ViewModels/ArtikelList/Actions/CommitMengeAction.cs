/*
 * Commits the typed quantity of the current position by bringing the total Anzahl of its scanned
 * codes into line with Menge, then marks the quantity as set. ExecuteAction takes (Strichcode,
 * DataMatrixCode, Anzahl) snapshots of the scans before and after the adjustment. UndoCommit and
 * RedoCommit rebuild ScannedCodes from those snapshots, so they depend on an earlier ExecuteAction
 * that got past validation. A zero quantity where an empty quantity is not allowed raises the
 * blinking warning instead, and nothing is committed.
 */
using AIT2.Poco.Light;
using DalsaVia.Serialization;
using DalsaVia.ViewModels.Common.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalsaVia.Helper;

namespace DalsaVia.ViewModels.ArtikelList.Actions
{
    public class CommitMengeAction : ArtikelListAction
    {
        #region CONSTRUCTORS
        public CommitMengeAction(ArtikelListViewModel viewModel, bool changeMode) : base(viewModel)
        {
            _changeMode = changeMode;
        }
        #endregion

        #region FIELDS
        /// <summary>
        /// Scans as they were before the adjustment. One of the first two items is expected to be
        /// non-null, and UndoCommit uses that to pick the ScanViewModel constructor.
        /// </summary>
        private List<Tuple<AIT2StrichcodeLightPoco, AIT2DataMatrixCodeLightPoco, int>> _scannedCodesBefore;
        private List<Tuple<AIT2StrichcodeLightPoco, AIT2DataMatrixCodeLightPoco, int>> _scannedCodesAfter;
        /// <summary>
        /// Only decides whether the warning path also switches the keyboard to quantity entry.
        /// </summary>
        private bool _changeMode;
        /// <summary>
        /// IsMengeSet as found before this commit, which UndoCommit restores.
        /// </summary>
        private bool _isMengeSetBefore;
        #endregion

        #region EXECUTION
        protected override Task<bool> ExecuteAction()
        {
            var currentPosition = VM.CurrentPosition;
            if (currentPosition != null && currentPosition.ScannedCodes != null)
            {
                _isMengeSetBefore = currentPosition.IsMengeSet;
                // Outside active quantity entry, a commit only goes ahead for a position that is
                // not set yet, has Menge 0 and allows an empty quantity. Every other case is
                // refused without changes.
                if(!VM.IsEnteringMenge && (_isMengeSetBefore || currentPosition.Menge != 0 || !VM.IsEmptyMengeValid)) return Task.FromResult(false);
                // A zero quantity where empty is invalid shows the missing-quantity warning and
                // refuses the commit.
                if (currentPosition.Menge == 0 && !VM.IsEmptyMengeValid)
                {
                    if (_changeMode)
                    {
                        VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
                    }
                    VM.MengeBlinking = currentPosition.Menge;
                    // Setting false before true gives a false-to-true change every time the
                    // warning fires, even if the flag was already true.
                    VM.IsMengeBlinking = false;
                    VM.IsMengeBlinking = true;
                    VM.IsArtikelBlinking = false;
                    VM.IsArtikelBlinking = true;
                    VM.IsArtikelError = true;
                    VM.IsMengeMissing = true;
                    VM.PlayWarning();
                    return Task.FromResult(false);
                }
                // Taken before any Anzahl changes, so that undo can restore the scans exactly as
                // counted.
                _scannedCodesBefore = currentPosition.ScannedCodes.Select(s => new Tuple<AIT2StrichcodeLightPoco, AIT2DataMatrixCodeLightPoco, int>(s.Strichcode, s.DataMatrixCode, s.Anzahl)).ToList();
                // With no scans, nothing is reconciled and the commit only marks the quantity as
                // set.
                if (currentPosition.ScannedCodes.Any())
                {
                    var total = currentPosition.ScannedCodes.Sum(s => s.Anzahl);
                    if (currentPosition.Menge > total)
                    {
                        // The surplus goes onto the most recently scanned code. For example, scans
                        // of 2 and 1 (the 1 scanned last) with Menge 5 give a total of 3, so the
                        // later scan becomes 3.
                        currentPosition.ScannedCodes.OrderByDescending(s => s.TimestampLastScan).First().Anzahl += currentPosition.Menge - total;
                    }
                    else if (currentPosition.Menge < total)
                    {
                        // Units to take away, removed pass by pass until the total equals Menge. A
                        // Menge of 0 removes every scan.
                        var needRemove = total - currentPosition.Menge;
                        do
                        {
                            // Strichcode scans are used up before any DataMatrixCode scan is
                            // touched. The newest Strichcode scan with Anzahl above 1 is reduced,
                            // but never below 1. Only when all Strichcode scans are at 1 is the
                            // newest one removed.
                            if (currentPosition.ScannedCodes.Any(s => s.Strichcode != null))
                            {
                                // Decrease Anzahl of Strichcode scans first
                                if (currentPosition.ScannedCodes.Any(s => s.Strichcode != null && s.Anzahl > 1))
                                {
                                    var scan = currentPosition.ScannedCodes.Where(s => s.Strichcode != null && s.Anzahl > 1).OrderByDescending(s => s.TimestampLastScan).First();
                                    if (scan.Anzahl > needRemove)
                                    {
                                        scan.Anzahl -= needRemove;
                                        needRemove = 0;
                                    }
                                    else
                                    {
                                        // Brings this scan down to 1 and carries the rest. For
                                        // example, Anzahl 3 with needRemove 3 leaves needRemove 1
                                        // for the next pass, which then removes a whole scan.
                                        needRemove -= scan.Anzahl - 1;
                                        scan.Anzahl = 1;
                                    }
                                }
                                else
                                {
                                    // Every Strichcode scan is at 1 here, so dropping the newest
                                    // one removes exactly one unit.
                                    var scan = currentPosition.ScannedCodes.Where(s => s.Strichcode != null).OrderByDescending(s => s.TimestampLastScan).First();
                                    currentPosition.ScannedCodes.Remove(scan);
                                    needRemove--;
                                }
                            }
                            else if (currentPosition.ScannedCodes.Any(s => s.DataMatrixCode != null && s.Anzahl > 1))
                            {
                                // Decrease Anzahl of DataMatrixCode scans after
                                var scan = currentPosition.ScannedCodes.Where(s => s.DataMatrixCode != null && s.Anzahl > 1).OrderByDescending(s => s.TimestampLastScan).First();
                                if (scan.Anzahl > needRemove)
                                {
                                    scan.Anzahl -= needRemove;
                                    needRemove = 0;
                                }
                                else
                                {
                                    // Same carry rule as for Strichcode scans: the scan keeps 1
                                    // and the remainder moves to the next pass.
                                    needRemove -= scan.Anzahl - 1;
                                    scan.Anzahl = 1;
                                }
                            }
                            else
                            {
                                // Only DataMatrixCode scans with Anzahl 1 remain here, so the
                                // newest one is removed.
                                var scan = currentPosition.ScannedCodes.Where(s => s.DataMatrixCode != null).OrderByDescending(s => s.TimestampLastScan).First();
                                currentPosition.ScannedCodes.Remove(scan);
                                needRemove--;
                            }
                        } while (needRemove > 0);
                    }
                }
                // Snapshot of the reconciled scans, which RedoCommit replays.
                _scannedCodesAfter = currentPosition.ScannedCodes.Select(s => new Tuple<AIT2StrichcodeLightPoco, AIT2DataMatrixCodeLightPoco, int>(s.Strichcode, s.DataMatrixCode, s.Anzahl)).ToList();
                VM.IsEnteringMenge = false;
                currentPosition.IsMengeSet = true;
                return Task.FromResult(true);
            }
            return Task.FromResult(false);
        }
        /// <summary>
        /// Restores the scans from before the commit and reopens quantity entry. This overrides the
        /// IsEnteringMenge false that UndoCommit sets.
        /// </summary>
        protected override void UndoAction()
        {
            UndoCommit();
            VM.IsEnteringMenge = true;
        }
        /// <summary>
        /// Rebuilds the scans from the snapshot and restores the previous IsMengeSet state.
        /// </summary>
        public void UndoCommit()
        {
            // Without a current position nothing is restored. A null before-snapshot leaves the
            // scan list empty.
            if (VM.CurrentPosition != null)
            {
                VM.CurrentPosition.ScannedCodes.Clear();
                if (_scannedCodesBefore != null)
                {
                    foreach (var code in _scannedCodesBefore)
                    {
                        if (code.Item1 != null)
                        {
                            // Item1 holds the Strichcode. When it is null, the entry came from a
                            // DataMatrixCode scan stored in Item2. Item3 is the count.
                            VM.CurrentPosition.ScannedCodes.Add(new ScanViewModel(code.Item1, code.Item3));
                        }
                        else
                        {
                            VM.CurrentPosition.ScannedCodes.Add(new ScanViewModel(code.Item2, code.Item3));
                        }
                    }
                }
                VM.IsEnteringMenge = false;
                VM.CurrentPosition.IsMengeSet = _isMengeSetBefore;
                // Leaves the keyboard in quantity mode so the amount can be retyped.
                VM.KeyboardMode = ArtikelListViewModel.KEYBOARD_MODE_MENGE;
            }
        }
        /// <summary>
        /// Replaces the scans with the after-commit snapshot. Unlike UndoCommit, it leaves
        /// IsMengeSet and IsEnteringMenge unchanged. It needs a completed ExecuteAction for the
        /// snapshot to exist.
        /// </summary>
        public void RedoCommit()
        {
            VM.CurrentPosition.ScannedCodes.Clear();
            foreach (var code in _scannedCodesAfter)
            {
                if (code.Item1 != null)
                {
                    VM.CurrentPosition.ScannedCodes.Add(new ScanViewModel(code.Item1, code.Item3));
                }
                else
                {
                    VM.CurrentPosition.ScannedCodes.Add(new ScanViewModel(code.Item2, code.Item3));
                }
            }
        }
        /// <summary>
        /// Any two commit actions count as the same, whatever their mode or snapshots. A null
        /// argument yields false.
        /// </summary>
        public override bool SameAction(IUndoableAction otherAction)
        {
            return GetType() == otherAction?.GetType();
        }
        #endregion
    }
}
