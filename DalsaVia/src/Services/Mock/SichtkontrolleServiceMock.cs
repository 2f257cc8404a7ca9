/*
 * Variant of the visual-inspection service that works on its own "sichtkontrolle_mock" Realm. The
 * constructor does not reload a session. CreateSession writes a new entity, but CancelSession and
 * SubmitSession only drop the in-memory reference and leave the written entity in place.
 */
using Microsoft.Extensions.Logging;
using DalsaVia.Persistence;
using System;
using System.Threading.Tasks;
using DalsaVia.Services.Base;
using Realms;

namespace DalsaVia.Services.Mock
{
    public class SichtkontrolleServiceMock : RealmService, ISichtkontrolleService
    {
        public SichtkontrolleServiceMock(ILogger logger) : base(logger, "sichtkontrolle_mock") { }

        public SichtkontrolleEntity CurrentSession { get; private set; }

        public void CreateSession()
        {
            // A second session is refused until CancelSession or SubmitSession clears the
            // reference.
            if (CurrentSession != null)
            {
                throw new InvalidOperationException("Es ist bereits eine offene Sitzung vorhanden!");
            }
            var session = new SichtkontrolleEntity();
            _realm.Write(() => _realm.Add(session));
            CurrentSession = session;
        }

        public void CancelSession()
        {
            CurrentSession = null;
        }

        public Task SubmitSession()
        {
            CurrentSession = null;
            return Task.CompletedTask;
        }
    }

}
