/*
 * Keeps an in-memory copy of the assortment with detailed stock levels, keyed by ArtikelTypNr, and
 * forwards stock queries and corrections to the server services. BeginUpdate starts LoadSortiment,
 * which runs the server query on a background task and then swaps in a freshly built dictionary.
 * WaitForUpdate and Reset wait on that same stored task. The volatile flags and the load task are
 * shared between callers, and an AsyncLock keeps loads from overlapping. The other calls run the
 * synchronous server methods on the thread pool behind an ExceptionHandler policy.
 */
using VelviTix.Data;
using VelviTix.Service.current;
using DalsaVia.Services.Exceptions;
using DalsaVia.Services.Mappers;
using Bmbsqd.Async;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.Services.Impl
{
    public class LagerstandService : ILagerstandService
    {
        private readonly ILogger<LagerstandService> _logger;
        private readonly IAIT2ArtikelLightServiceQuery _artikelLightServiceQuery;
        private readonly IAIT2ArtikelLightServiceCommand _commandService;
        /// <summary>
        /// Holds the running load task while a load is in progress and is set back to null when it
        /// ends, so waiters that find null fall through to Task.CompletedTask.
        /// </summary>
        private volatile Task _load;
        private volatile bool _isUpdating;

        /// <summary>
        /// _lastUpdateSuccessfulSet tells LastUpdateSuccessful whether _lastUpdateSuccessful holds
        /// a real outcome yet; both start false and Reset returns them to false.
        /// </summary>
        private volatile bool _lastUpdateSuccessful;

        private volatile bool _lastUpdateSuccessfulSet;

        /// <summary>
        /// Achtung, dieses Feld ist asynchron initialisiert!
        /// </summary>
        private volatile Dictionary<int, AIT2LagerstaendeLightPocoV2> _sortiment = new Dictionary<int, AIT2LagerstaendeLightPocoV2>();

        private AsyncLock _loadLock = new AsyncLock();

        public LagerstandService(ILogger<LagerstandService> logger, IAIT2ArtikelLightServiceQuery artikelLightServiceQuery, IAIT2ArtikelLightServiceCommand commandService)
        {
            _logger = logger;
            _artikelLightServiceQuery = artikelLightServiceQuery;
            _commandService = commandService;
        }

        /// <summary>
        /// Being async void, the caller can neither await nor observe this load; WaitForUpdate is
        /// the way to wait for its outcome.
        /// </summary>
        public async void BeginUpdate()
        {
            await LoadSortiment();
        }


        public async Task<AIT2LagerstaendeLightPocoV2> GetDetailedLagerstand(int artikelTypNr)
        {
            // The blocking query runs on the thread pool inside the policy built by
            // ExceptionHandler with the given context text.
            return await Task.Factory.StartNew(() =>
                ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen des Lagerstands").Execute(() =>
                    _artikelLightServiceQuery.GetDetailedLagerstand(artikelTypNr)
                )
            );
        }

        public Task<List<LagerkorrekturGrundLightPocoV1>> GetLagerkorrekturGruende()
        {
            return Task.Factory.StartNew(() =>
               ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen der Lagerkorrekturgründe").Execute(() =>
                   _artikelLightServiceQuery.GetLagerkorrekturGruende()
               )
           );
        }

        public Task ExecuteLagerkorrektur(AIT2LagerstaendeLightPocoV2 neueLagerstaende, LagerkorrekturGrundLightPocoV1 grund, UserLightPocoV1 user)
        {
            // The command service takes the V1 shape, so each V2 entry is copied field by field,
            // with Lagerort converted through LagerorteMapper.ConvertToV2.
            AIT2LagerstaendeLightPocoV1 neueLagerstaendeV1 = new AIT2LagerstaendeLightPocoV1()
            {
                ArtikelTypNr = neueLagerstaende.ArtikelTypNr,
                GesamtLagerstand = neueLagerstaende.GesamtLagerstand,
                List = neueLagerstaende.List.Select(p => new AIT2LagerstandLightPocoV1()
                {
                    IsAutoCreatedNotRemoved = p.IsAutoCreatedNotRemoved,
                    IsDefaultLagerortForArtikel = p.IsDefaultLagerortForArtikel,
                    Lagerort = LagerorteMapper.ConvertToV2(p.Lagerort),
                    Lagerstand = p.Lagerstand
                }).ToList()
            };


            string errorMsg = "bei der Lagerkorrektur";
            // The onRetry callback throws, so the first AIT2CouldNotWriteToDataStoreException
            // becomes a RemoteException carrying the support text and the write is not repeated;
            // Wrap places this policy inside the ExceptionHandler policy.
            RetryPolicy errors = Policy.Handle<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException>().Retry(1, (ex, count) =>
            {
                throw new RemoteException($"Am Server ist ein Fehler {errorMsg} aufgetreten.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", ex);
            });
            return Task.Factory.StartNew(() =>
               ExceptionHandler.WrapInRemoteExceptionWithUserMsg(errorMsg).Wrap(errors).Execute(() =>
                   _commandService.ExecuteLagerkorrektur(neueLagerstaendeV1, grund, user)
               )
           );
        }

        /// <summary>
        /// Returns the outcome of the load in progress, or of the last finished one if none runs;
        /// it is false before any load and after Reset.
        /// </summary>
        public async Task<bool> WaitForUpdate()
        {
            if (_isUpdating)
            {
                await (_load ?? Task.CompletedTask);
            }
            return _lastUpdateSuccessful;
        }


        public IReadOnlyDictionary<int, AIT2LagerstaendeLightPocoV2> Sortiment => _sortiment;

        public bool IsUpdating => _isUpdating;

        /// <summary>
        /// null until a load has finished once, or again after Reset; afterwards the outcome of the
        /// latest load.
        /// </summary>
        public bool? LastUpdateSuccessful => _lastUpdateSuccessfulSet ? (bool?)_lastUpdateSuccessful : null;

        public DateTime? LastSuccessfulUpdate { get; private set; }

        public RemoteException LastException { get; private set; }

        private async Task LoadSortiment()
        {
            // Callers that see a load running take the else branch and await its task. The lock is
            // held until the load completes, so a caller that passed this check before the flag
            // was raised waits on the lock and then runs a load of its own.
            if (_isUpdating == false)
            {
                using (await _loadLock)
                {
                    if (_isUpdating == false)
                    {
                        _load = Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen des Sortiments").Execute(() =>
                                {
                                    // The new dictionary is filled completely before it replaces
                                    // _sortiment, so Sortiment shows either the old or the new
                                    // set. A duplicate ArtikelTypNr makes Add throw and leaves the
                                    // previous dictionary in place.
                                    var sortiment = new Dictionary<int, AIT2LagerstaendeLightPocoV2>();
                                    foreach (AIT2LagerstaendeLightPocoV2 d in _artikelLightServiceQuery.GetSortimentWithDetailedLagerstand())
                                    {
                                        sortiment.Add(d.ArtikelTypNr, d);
                                    }
                                    _sortiment = sortiment;
                                    _lastUpdateSuccessfulSet = true;
                                    _lastUpdateSuccessful = true;
                                    LastSuccessfulUpdate = DateTime.Now;
                                    LastException = null;
                                });
                            }
                            catch (RemoteException ex)
                            {
                                // Only RemoteException is caught; the failure is logged and
                                // recorded instead of rethrown, so awaiting _load does not throw
                                // for it.
                                _logger.LogError(ex, "Fehler beim Abfragen des Sortiments");
                                _lastUpdateSuccessfulSet = true;
                                _lastUpdateSuccessful = false;
                                LastException = ex;
                            }
                        });
                        // The flag is raised after the task is created and cleared after it
                        // completes. _load is then nulled so WaitForUpdate and Reset stop waiting
                        // on it.
                        _isUpdating = true;
                        await _load;
                        _isUpdating = false;
                        _load = null;
                    }
                }
            }
            else
            {
                // Copied to a local because the loading caller may null _load between the check
                // and the await.
                Task load = _load;
                if (load != null)
                {
                    await load;
                }
            }
        }

        /// <summary>
        /// Waits for a running load, then returns the cache and every status value to its initial
        /// state.
        /// </summary>
        public async Task Reset()
        {
            if (_isUpdating)
            {
                await (_load ?? Task.CompletedTask);
            }
            _sortiment = new Dictionary<int, AIT2LagerstaendeLightPocoV2>();
            _lastUpdateSuccessful = false;
            _lastUpdateSuccessfulSet = false;
            _load = null;
            _isUpdating = false;
            LastSuccessfulUpdate = null;
            LastException = null;
        }

        public async Task ExecuteEditVerkaufsLagerKapazitaet(ArtikelVerkaufsLagerLightKapazitaetPoco newCapacityInformation)
        {
            // No exception wrapper is applied here, so server errors come out of the returned task
            // as thrown.
            await Task.Factory.StartNew(() => _commandService.UpdateVerkaufsLagerKapazitaet(newCapacityInformation));
        }
    }
}
