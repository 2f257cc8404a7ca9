/*
 * Runs a permanent-inventory counting session on the device, kept in a local Realm store with the
 * server called through command and query services. A caller loads the count lists with
 * FindErfassungslisten, opens one with CreateSession, and ends it with either SubmitSession or
 * CancelSession. CurrentSession is the only session state, and at most one may be open at a time.
 * Remote calls run on background tasks. Their failures are turned into RemoteException messages
 * for the user.
 */
using VelviTix.Data;
using VelviTix.Service.current;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services.Base;
using DalsaVia.Services.Exceptions;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.Services.Impl
{
    public class PermanenteInventurService : RealmService, IPermanenteInventurService
    {
        private readonly ILogger _logger;
        private readonly IAIT2InventurLightServiceCommand _commandService;
        private readonly IAIT2InventurLightServiceQuery _queryService;
        private readonly IAIT2ArtikelLightServiceCommand _artikelCommandService;

        /// <summary>
        /// Null while no session is open. It is set only by CreateSession and cleared only by
        /// Reset.
        /// </summary>
        public PermanenteInventurEntity CurrentSession { get; private set; }

        public PermanenteInventurService(
            ILogger<IPermanenteInventurService> logger,
            IAIT2InventurLightServiceCommand commandService,
            IAIT2InventurLightServiceQuery queryService,
            IAIT2ArtikelLightServiceCommand artikelCommandService
            ) : base(logger, RealmHelper.PERMANENTE_INVENTUR)
        {
            _logger = logger;
            _commandService = commandService;
            _queryService = queryService;
            _artikelCommandService = artikelCommandService;
            // SingleOrDefault throws if the store holds more than one session, so the store must
            // never hold more than one. A session left over from an earlier run is picked up again
            // here.
            CurrentSession = _realm.All<PermanenteInventurEntity>().SingleOrDefault();
            // A stored session with a null Id is discarded instead of resumed.
            if (CurrentSession != null && CurrentSession.Id == null) Reset();
        }

        public Task CreateInventurvormerkung(int artikelTypNr)
        {
            string errorMsg = "beim Erstellen einer Inventurvormerkung";
            // With Retry(1), the callback runs on the first handled exception and throws from
            // there. So a write or not-found failure becomes a RemoteException at once, without a
            // second call.
            RetryPolicy errors = Policy
              .Handle<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException>()
              .Or<VelviTix.Exceptions.AIT2ElementNotFoundException>()
              .Retry(1, (ex, count) =>
              {
                  throw new RemoteException(String.Format(
                      "Am Server ist ein Fehler {0} aufgetreten.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", errorMsg), ex);
              });

            return Task.Factory.StartNew(() =>
            {
                ExceptionHandler
                  .WrapInRemoteExceptionWithUserMsg(errorMsg).Wrap(errors)
                  .Execute(() =>
                  {
                      _artikelCommandService.CreateInventurvormerkung(artikelTypNr);
                  });
            });
        }

        public Task<PermInventurenLightPocoV4> FindErfassungslisten()
        {
            var task = Task.Factory.StartNew<PermInventurenLightPocoV4>(() =>
            {
                return ExceptionHandler
                  .WrapInRemoteExceptionWithUserMsg("beim Abfragen der Erfassungslisten")
                  .Execute<PermInventurenLightPocoV4>(() =>
                  {
                      return _queryService.GetPermanenteInventuren();
                  });
            });
            return task;
        }

        public void CreateSession(PermInventurLightPocoV2 erfassungsliste, List<AIT2ArtikelLightPocoV3> artikel, List<LagerorteLightPocoV2> lagerorte)
        {
            // Only one open session is allowed, so the caller must submit or cancel the current
            // one first.
            if (CurrentSession != null)
            {
                throw new InvalidOperationException("Es ist bereits eine offene Sitzung vorhanden!");
            }

            ResetArtikel();
            var artikelEntities = artikel.Select(a => ArtikelMapper.ToEntity(a)).ToList();

            var session = PermanenteInventurMapper.ToEntity(erfassungsliste, artikelEntities, lagerorte);
            // The session and each position get fresh Guid strings, so they cannot clash with
            // stored objects when the session is added with update: false.
            session.Guid = Guid.NewGuid().ToString();

            foreach (PermanenteInventurPositionEntity position in session.Erfassungsliste)
            {
                position.ID = Guid.NewGuid().ToString();
                // Every position starts uncounted with a quantity of zero. Counting later sets
                // IsZaehlung.
                position.Menge = 0;
                position.IsZaehlung = false;
            }

            _realm.Write(() =>
            {
                _realm.Add(session, update: false);
            });
            CurrentSession = session;
        }

        public async Task SubmitSession()
        {
            if (CurrentSession == null)
            {
                throw new InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }

            // The completed flag is written before the upload. If the upload throws, Reset never
            // runs, and the session stays stored as completed.
            _realm.Write(() =>
            {
                CurrentSession.IsCompleted = true;
            });

            // An article is sent only when all of its storage-location positions are counted. For
            // example, if article type 7 has three positions and only two are counted, none of the
            // three are included.
            IEnumerable<PermanenteInventurPositionEntity> artikelPositionen =
              CurrentSession.Erfassungsliste.GroupBy(p => p.Artikel.ArtikelTypNr)
              .Where(artikel => artikel.All(lagerPos => lagerPos.IsZaehlung))
              .SelectMany(artikel => artikel);
            // The POCO is built on the calling thread, so the background task works only on the
            // mapped object and not on the session entity.
            var poco = PermanenteInventurMapper.ToPoco(CurrentSession, artikelPositionen);
            await Task.Factory.StartNew(() =>
            {
                string errorMsg = "bei der Verarbeitung der Zählliste";
                // As in CreateInventurvormerkung, the retry callback turns the first argument,
                // format or write failure into a RemoteException.
                RetryPolicy errors = Policy
                  .Handle<ArgumentException>()
                  .Or<FormatException>()
                  .Or<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException>()
                  .Retry(1, (ex, count) =>
                  {
                      throw new RemoteException(String.Format(
                          "Am Server ist ein Fehler {0} aufgetreten.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", errorMsg), ex);
                  });

                ExceptionHandler
                  .WrapInRemoteExceptionWithUserMsg(errorMsg).Wrap(errors)
                  .Execute(() =>
                  {
                      _commandService.SubmitPermInventurliste(poco);
                  });
            });

            // Reached only after a successful submit, and it clears the local store.
            Reset();
        }

        public void CancelSession()
        {
            if (CurrentSession == null)
            {
                throw new InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }
            Reset();
        }

        /// <summary>
        /// ResetArtikel and base.Reset run before CurrentSession is cleared. The property is left
        /// null even when the stored data was already removed.
        /// </summary>
        public override void Reset()
        {
            ResetArtikel();
            base.Reset();
            CurrentSession = null;
        }
    }
}
