/*
 * Keeps counting-session data in a Realm database supplied by RealmService: one settings object
 * holding a stored copy of the article assortment and timestamps, plus at most one open session.
 * The constructor loads or creates the settings and rebuilds the in-memory assortment from the
 * stored articles. UpdateSortiment pulls a fresh assortment through ISortimentService and replaces
 * the stored one, but only while no session is open. CreateSession opens a session. SubmitSession
 * sends it to the server and then deletes the local session data. CancelSession deletes the data
 * without sending it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DalsaVia.Persistence;
using AIT2.Poco.Tools;
using AIT2.Poco.Light;
using AIT2.Poco.Enum;
using DalsaVia.Helper;
using System.Runtime.CompilerServices;
using DalsaVia.Services.Base;
using DalsaVia.Services.Exceptions;
using DalsaVia.Helper.Utilities;
using SellaNia.Base;
using Bmbsqd.Async;
using AIT2.Poco.Enum.Text;
using BDS.Time;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;
using DalsaVia.Resources.Strings;
using Realms;
using DalsaVia.Persistence.Mapper;
using Xamarin.CustomControls;
using VelviTix.Service.current;
using VelviTix.Data;
using Polly;

namespace DalsaVia.Services.Impl
{
    public class StichtagsinventurService : RealmService, IStichtagsinventurService
    {
        private readonly ILogger _logger;
        private readonly ISortimentService _sortimentService;
        private readonly IAIT2InventurLightServiceQuery _queryService;
        private readonly IAIT2InventurLightServiceCommand _commandService;

        /// <summary>
        /// Realm-backed settings object; UpdateSortiment reads it again after its asynchronous
        /// write.
        /// </summary>
        private StichtagsinventurSettingsEntity _settings;
        /// <summary>
        /// In-memory copy of the stored assortment, kept in step with the settings by the
        /// constructor, UpdateSortiment and Reset.
        /// </summary>
        private List<AIT2ArtikelLightPocoV3> _sortiment = new List<AIT2ArtikelLightPocoV3>();

        public StichtagsinventurService(ILogger<IStichtagsinventurService> logger, ISortimentService sortimentService, IAIT2InventurLightServiceQuery queryService, IAIT2InventurLightServiceCommand commandService)
            : base(logger, RealmHelper.STICHTAGSINVENTUR)
        {
            _logger = logger;
            _sortimentService = sortimentService;
            _queryService = queryService;
            _commandService = commandService;
            // SingleOrDefault expects at most one settings object and one session; on the first
            // start an empty settings object is created.
            _settings = _realm.All<StichtagsinventurSettingsEntity>().SingleOrDefault();
            CurrentSession = _realm.All<StichtagsinventurEntity>().SingleOrDefault();
            if (_settings == null)
            {
                _realm.Write(() => _realm.Add(_settings = new StichtagsinventurSettingsEntity()));
            }
            if (_settings.Sortiment != null)
            {
                foreach (ArtikelEntity artikelEntity in _settings.Sortiment)
                {
                    _sortiment.Add(ArtikelMapper.ToPoco(artikelEntity));
                }
            }
        }

        public StichtagsinventurEntity CurrentSession { get; private set; }

        public DateTime? LatestSortiment => _settings.SortimentTimestamp?.DateTime;

        public DateTime? LastSessionStart => _settings.LatestSession?.DateTime;

        public DateTime? LastInventurStart => _settings.LatestSessionInventurstart?.DateTime;

        public IReadOnlyList<AIT2ArtikelLightPocoV3> Sortiment => _sortiment;

        /// <summary>
        /// Reuses the stored start when a session was begun today or continuing the previous day is
        /// requested. Otherwise a count before 8 o'clock belongs to the previous day. For example,
        /// Monday at 7:30 gives Sunday, so Sunday 08:00; Tuesday at 9:00 on a working day gives
        /// Tuesday 18:00.
        /// </summary>
        public DateTime GetInventurStartVorschlag(bool vortagFortsetzen)
        {
            if (LastInventurStart.HasValue && ((LastSessionStart >= DateTime.Today) || vortagFortsetzen))
                return LastInventurStart.Value;

            DateTime zählTag = DateTime.Now.Hour >= 8 ? DateTime.Today : DateTime.Today.AddDays(-1);

            // Am Sonntag und an Feiertagen wird eine Zählung um 8 Uhr angenommen,
            // am Samstag um 12 Uhr und an den übrigen Tagen um 18 Uhr.

            if ((zählTag.DayOfWeek == DayOfWeek.Sunday) || DateTools.IsFeiertag(zählTag))
                return zählTag.AddHours(8);

            if (zählTag.DayOfWeek == DayOfWeek.Saturday)
                return zählTag.AddHours(12);

            return zählTag.AddHours(18);
        }

        public async Task UpdateSortiment()
        {
            if (CurrentSession != null)
            {
                throw new InvalidOperationException("Das Sortiment darf nicht während einer offenen Sitzung aktualisiert werden!");
            }

            // BeginUpdate starts the load, and WaitForUpdate awaits it and returns its outcome. On
            // failure, the error recorded by the sortiment service is rethrown.
            _sortimentService.BeginUpdate();

            if (await _sortimentService.WaitForUpdate())
            {
                // Clearing and refilling happen in one write transaction, so the stored assortment
                // is replaced as a whole. The settings object is looked up through the realm the
                // transaction hands in.
                await _realm.WriteAsync(realm =>
                {
                    _sortiment.Clear();
                    ResetArtikelInTransaction(realm);
                    StichtagsinventurSettingsEntity settings = realm.All<StichtagsinventurSettingsEntity>().SingleOrDefault();
                    foreach (AIT2ArtikelLightPocoV3 artikelPoco in _sortimentService.Sortiment)
                    {
                        _sortiment.Add(artikelPoco);
                        settings.Sortiment.Add(ArtikelMapper.ToEntity(artikelPoco));
                    }
                    settings.SortimentTimestamp = Helper.Helper.ToDateTimeOffset(DateTime.Now);
                });
                // Read again from this service's realm after the asynchronous write.
                _settings = _realm.All<StichtagsinventurSettingsEntity>().SingleOrDefault();
            }
            else
            {
                throw _sortimentService.LastException;
            }
        }

        public void CreateSession(DateTime start)
        {
            if (CurrentSession != null)
            {
                throw new InvalidOperationException("Es ist bereits eine offene Sitzung vorhanden!");
            }

            // Records the creation time and the chosen counting start, which
            // GetInventurStartVorschlag reuses later.
            StichtagsinventurEntity session = new StichtagsinventurEntity
            {
                Guid = Guid.NewGuid().ToString(),
                Started = Helper.Helper.ToDateTimeOffset(start)
            };

            _realm.Write(() =>
            {
                _settings.LatestSession = Helper.Helper.ToDateTimeOffset(DateTime.Now);
                _settings.LatestSessionInventurstart = session.Started;
                _realm.Add(session);
            });

            CurrentSession = session;
        }

        public async Task SubmitSession()
        {
            if (CurrentSession == null)
            {
                throw new InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }

            // Positions with an article and positions with a barcode are each paired with their
            // quantity for the limit check.
            Helper.Helper.CheckMaxMengen(CurrentSession.Positionen.Where(p => p.Artikel != null).Select(p => Tuple.Create(p.Artikel, p.Menge)), CurrentSession.Positionen.Where(p => p.Strichcode != null).Select(p => Tuple.Create(p.Strichcode, p.Menge)));

            // The session is marked completed before sending. If sending throws, the exception
            // propagates and the completed session stays stored.
            _realm.Write(() => CurrentSession.IsCompleted = true);

            InventurLightPocoV1 poco = StichtagsinventurMapper.ToPoco(CurrentSession);
            await Task.Factory.StartNew(() =>
            {
                string errorMsg = "bei der Verarbeitung der Stichtagsinventurzählung";

                // The retry callback itself throws, so a matching exception is never retried but
                // becomes a RemoteException with the server-side message.
                var retryPolicy = Policy.Handle<ArgumentException>().Or<FormatException>().Or<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException>().Retry(1,
                    (exception, count) =>
                    {
                        throw new RemoteException($"Am Server ist ein Fehler {errorMsg} aufgetreten.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", exception);
                    });

                ExceptionHandler
                    .WrapInRemoteExceptionWithUserMsg(errorMsg)
                    .Wrap(retryPolicy)
                    .Execute(() => _commandService.SubmitStichtagsinventurliste(poco));
            });

            // Local session data is removed only after the submit call returned without throwing.
            _realm.Write(() =>
            {
                _realm.RemoveAll<StichtagsinventurEntity>();
                _realm.RemoveAll<StichtagsinventurPositionEntity>();
                _realm.RemoveAll<ArtikelScanEntity>();
                _realm.RemoveAll<DataMatrixCodeEntity>();
                CurrentSession = null;
            });
        }

        public void CancelSession()
        {
            if (CurrentSession == null)
            {
                throw new InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }

            _realm.Write(() =>
            {
                _realm.RemoveAll<StichtagsinventurEntity>();
                _realm.RemoveAll<StichtagsinventurPositionEntity>();
                _realm.RemoveAll<ArtikelScanEntity>();
                _realm.RemoveAll<DataMatrixCodeEntity>();
                CurrentSession = null;
            });
        }

        public async Task<int> GetInvGebucht(int artikelTypNr)
        {
            if (CurrentSession == null)
            {
                throw new InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }

            // The session start is sent to the query service in UTC.
            DateTime invStart = CurrentSession.Started.UtcDateTime;

            return await Task.Factory.StartNew(() =>
            {
                return ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen von Inventur gebuchter Lagerstand.").Execute(() => _queryService.GetInvGebuchtFor(artikelTypNr, invStart));
            });
        }

        /// <summary>
        /// Replaces the settings with a fresh empty object and clears the in-memory assortment and
        /// the current session.
        /// </summary>
        public override void Reset()
        {
            _realm.Write(() =>
            {
                _realm.RemoveAll<StichtagsinventurSettingsEntity>();
                ResetInTransaction(_realm);

                _realm.Add(_settings = new StichtagsinventurSettingsEntity());
            });
            _sortiment = new List<AIT2ArtikelLightPocoV3>();
            CurrentSession = null;
        }
    }
}
