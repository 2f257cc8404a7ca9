/*
 * Visual-inspection session service backed by the "sichtkontrolle" Realm. The constructor reloads
 * a stored session. CreateSession persists a new one only when none is open. CancelSession,
 * SubmitSession and Reset all end in the overridden Reset, which calls the inherited ResetArtikel
 * and base Reset before forgetting the session.
 */
using Microsoft.Extensions.Logging;
using DalsaVia.Persistence;
using System;
using System.Linq;
using System.Threading.Tasks;
using DalsaVia.Services.Base;

namespace DalsaVia.Services.Mock
{
    public class SichtkontrolleService : RealmService, ISichtkontrolleService
    {

        public SichtkontrolleService(ILogger<ISichtkontrolleService> logger) : base(logger, "sichtkontrolle")
        {
            // SingleOrDefault returns null when nothing is stored and throws when the Realm holds
            // more than one SichtkontrolleEntity, so at most one stored session is expected.
            CurrentSession = _realm.All<SichtkontrolleEntity>().SingleOrDefault();
        }

        public SichtkontrolleEntity CurrentSession { get; private set; }

        public void CreateSession()
        {
            if (CurrentSession != null)
            {
                throw new InvalidOperationException("Es ist bereits eine offene Sitzung vorhanden!");
            }
            // Articles are reset before the new session entity is written.
            ResetArtikel();
            var session = new SichtkontrolleEntity();
            _realm.Write(() => _realm.Add(session));
            CurrentSession = session;
        }

        public void CancelSession()
        {
            if (CurrentSession == null)
            {
                throw new InvalidOperationException("Es ist keine offene Sitzung vorhanden!");
            }
            // Unlike SubmitSession, cancelling requires an open session and throws when there is
            // none.
            Reset();
        }

        public Task SubmitSession()
        {
            Reset();
            return Task.CompletedTask;
        }

        public override void Reset()
        {
            ResetArtikel();
            base.Reset();
            // The session reference is cleared only after the inherited reset has run.
            CurrentSession = null;
        }
    }
}
