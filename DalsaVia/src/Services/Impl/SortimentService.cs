/*
 * Loads the article assortment from a remote query service on a background task and keeps the last
 * loaded list along with the outcome of the latest load. LoadSortiment holds an async lock for the
 * whole load, so loads never overlap. Callers that arrive while a load is running await the same
 * task stored in _load instead of starting another. WaitForUpdate and Reset also await that task
 * before they read or clear state. Stock and barcode lookups go straight to the query service on a
 * thread-pool task, and the shared exception handler wraps their failures.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bmbsqd.Async;
using VelviTix.Service.current;
using VelviTix.Data;
using Microsoft.Extensions.Logging;
using DalsaVia.Services.Exceptions;
using AIT2.Poco.Light;
using System.Runtime.CompilerServices;

namespace DalsaVia.Services.Impl
{
    public class SortimentService : ISortimentService
    {
        private readonly ILogger _logger;
        private readonly IAIT2ArtikelLightServiceQuery _artikelLightServiceQuery;

        /// <summary>
        /// Task of the running load, or null when none is running; reset to null by LoadSortiment
        /// when the load finishes.
        /// </summary>
        private volatile Task _load;
        private volatile bool _isUpdating;
        private volatile bool _lastUpdateSuccessful;
        /// <summary>
        /// Tells "no load has finished yet" apart from a failed load, so LastUpdateSuccessful can
        /// return null.
        /// </summary>
        private volatile bool _lastUpdateSuccessfulSet;
        private volatile List<AIT2ArtikelLightPocoV3> _sortiment = new List<AIT2ArtikelLightPocoV3>();

        private AsyncLock _loadLock = new AsyncLock();

        public SortimentService(ILogger<ISortimentService> logger, IAIT2ArtikelLightServiceQuery artikelLightServiceQuery)
        {
            _logger = logger;
            _artikelLightServiceQuery = artikelLightServiceQuery;
        }

        public IReadOnlyList<AIT2ArtikelLightPocoV3> Sortiment => _sortiment;

        public bool IsUpdating => _isUpdating;

        /// <summary>
        /// Null until the first load after construction or Reset finishes, then the outcome of the
        /// latest load.
        /// </summary>
        public bool? LastUpdateSuccessful
        {
            get
            {
                if (_lastUpdateSuccessfulSet)
                    return _lastUpdateSuccessful;
                else
                    return null;
            }
        }

        public DateTime? LastSuccessfulUpdate { get; private set; }

        public RemoteException LastException { get; private set; }

        /// <summary>
        /// Starts a load without waiting for it; UpdateSortiment pairs this with WaitForUpdate to
        /// get the result.
        /// </summary>
        public async void BeginUpdate()
        {
            await LoadSortiment();
        }

        public async System.Threading.Tasks.Task<int?> GetLagerstand(int artikelTypNr)
        {
            return await Task.Factory.StartNew(() =>
                ExceptionHandler
                    .WrapInRemoteExceptionWithUserMsg("beim Abfragen des Lagerstands")
                    .Execute(() => _artikelLightServiceQuery.GetLagerstand(artikelTypNr)));
        }
        public async System.Threading.Tasks.Task<List<AIT2ArtikelLightPocoV3>> FindByStrichcode(AIT2StrichcodeLightPoco strichcode)
        {
            return await Task.Factory.StartNew(() =>
                ExceptionHandler
                    .WrapInRemoteExceptionWithUserMsg("beim Abfragen eines unbekannten Codes")
                    .Execute(() => _artikelLightServiceQuery.FindByStrichcode(strichcode)));
        }

        /// <summary>
        /// Without a running load this returns the stored outcome at once, which is false if no
        /// load has finished yet.
        /// </summary>
        public async Task<bool> WaitForUpdate()
        {
            if (_isUpdating)
            {
                await (_load ?? Task.CompletedTask);
            }
            return _lastUpdateSuccessful;
        }

        private async System.Threading.Tasks.Task LoadSortiment()
        {
            if (!_isUpdating)
            {
                // A caller that passed the check above but waits here gets the lock only after the
                // running load is done, and then starts a fresh load.
                using (await _loadLock)
                {
                    if (!_isUpdating)
                    {
                        _load = Task.Factory.StartNew(() =>
                        {
                            // A RemoteException is logged and recorded rather than rethrown, so
                            // awaiting _load does not fault for it; callers read
                            // LastUpdateSuccessful and LastException instead.
                            try
                            {
                                ExceptionHandler
                                    .WrapInRemoteExceptionWithUserMsg("beim Abfragen des Sortiments")
                                    .Execute(() =>
                                    {
                                        _sortiment = _artikelLightServiceQuery.GetSortiment();
                                        // The flags are written after the new list, so a reader
                                        // that sees success also sees the new list.
                                        _lastUpdateSuccessfulSet = true;
                                        _lastUpdateSuccessful = true;
                                        LastSuccessfulUpdate = DateTime.Now;
                                        LastException = null;
                                    });
                            }
                            catch (RemoteException ex)
                            {
                                _logger.LogError(ex, "Fehler beim Abfragen des Sortiments");
                                _lastUpdateSuccessfulSet = true;
                                _lastUpdateSuccessful = false;
                                LastException = ex;
                            }
                        });
                        _isUpdating = true;

                        await _load;
                        _isUpdating = false;
                        _load = null;
                    }
                }
            }
            else
            {
                // Copied to a local because the finishing load sets _load to null.
                var load = _load;
                if (load != null)
                    await load;
            }
        }

        /// <summary>
        /// Waits for a running load first so it cannot write its result over the cleared state.
        /// </summary>
        public async Task Reset()
        {
            if (_isUpdating)
            {
                await (_load ?? Task.CompletedTask);
            }

            _sortiment = new List<AIT2ArtikelLightPocoV3>();
            _lastUpdateSuccessful = false;
            _lastUpdateSuccessfulSet = false;
            _load = null;
            _isUpdating = false;
            LastSuccessfulUpdate = null;
            LastException = null;
        }
    }
}
