/*
 * Keeps one stock-transfer session in its own Realm database and sends it to the server. The
 * constructor restores a stored session as CurrentSession, so a session survives restarts.
 * CreateSession must come before SubmitSession or CancelSession, and each checks whether a session
 * is open. Submitting checks quantities, marks the session completed and sends a mapped copy
 * through the command service on a background task. The session data is deleted only if that call
 * succeeds.
 */
using VelviTix.Service.current;

using DalsaVia.Services.Exceptions;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Helper;
using DalsaVia.Services.Base;

using Microsoft.Extensions.Logging;

using Polly;

using Realms;

using System;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.Services.Impl
{
    public class UmlagerungService : RealmService, IUmlagerungService
    {
        private readonly IAIT2LagerortLightServiceCommand commandService;

        private readonly ILagerstandService lagerstandService;

        public UmlagerungService( ILogger<UmlagerungService> logger,
                                  IAIT2LagerortLightServiceCommand commandService,
                                  ILagerstandService lagerstandService ) : base( logger, "umlagerung" )
        {
            // SingleOrDefault yields null when no session is stored and throws if more than one
            // is, so at most one UmlagerungEntity may exist.
            CurrentSession = _realm.All<UmlagerungEntity>().SingleOrDefault();

            this.commandService = commandService;
            this.lagerstandService = lagerstandService;
        }

        #region Properties
        public UmlagerungEntity CurrentSession { get; private set; }
        #endregion

        #region Methods
        public void CreateSession()
        {
            if( CurrentSession is object )
            {
                throw new InvalidOperationException( "Es ist bereits eine offene Sitzung vorhanden!" );
            }

            // Clears articles, barcodes and Besorger objects in its own transaction before the new
            // session is written in a second one.
            ResetArtikel();

            var session = new UmlagerungEntity();

            _realm.Write( () =>
            {
                _realm.Add( session, update: false );
            } );

            CurrentSession = session;
        }

        public void CancelSession()
        {
            if( CurrentSession is null )
            {
                throw new InvalidOperationException( "Es ist keine offene Sitzung vorhanden!" );
            }

            _realm.Write( () =>
            {
                _realm.RemoveAll<UmlagerungEntity>();
                _realm.RemoveAll<UmlagerungPositionEntity>();
                _realm.RemoveAll<LagerortEntity>();
                _realm.RemoveAll<ArtikelScanEntity>();
                _realm.RemoveAll<DataMatrixCodeEntity>();

                // Because the assignment is inside the transaction delegate, CurrentSession is
                // cleared only after the removals have run without throwing.
                CurrentSession = null;
            } );
        }

        public async Task SubmitSession()
        {
            if( CurrentSession is null )
            {
                throw new InvalidOperationException( "Es ist keine offene Sitzung vorhanden!" );
            }

            // Max-Mengen prüfen
            Helper.Helper.CheckMaxMengen(
                CurrentSession.Positionen.Where( p => p.Artikel is object ).Select( p => Tuple.Create( p.Artikel, p.Menge ) ),
                CurrentSession.Positionen.Where( p => p.Strichcode is object ).Select( p => Tuple.Create( p.Strichcode, p.Menge ) ) );

            _realm.Write( () =>
            {
                CurrentSession.IsCompleted = true;
            } );

            // Mapped on the calling thread so the background task below touches only the plain
            // object, not live Realm objects.
            var poco = UmlagerungMapper.ToPoco( CurrentSession );

            await Task.Factory.StartNew( () =>
            {
                var errorMsg = "bei der Verarbeitung der Umlagerung";

                // Wrapped innermost by the call below, so argument, format and data-store write
                // errors become a RemoteException before the outer policies see anything.
                var retryPoly = Policy
                    .Handle<ArgumentException>()
                    .Or<FormatException>()
                    .Or<VelviTix.Exceptions.AIT2CouldNotWriteToDataStoreException>()
                    .Retry( 1, ( ex, count ) =>
                    {
                        throw new RemoteException( $"Am Server ist ein Fehler {errorMsg} aufgetreten.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", ex );
                    } );

                ExceptionHandler
                    .WrapInRemoteExceptionWithUserMsg( errorMsg )
                    .Wrap( retryPoly )
                    .Execute( () =>
                    {
                        commandService.UpdateLagerortForArtikelList( poco );
                    } );
            } );

            // Skipped when the remote call throws: the session then stays stored with IsCompleted
            // set, and CurrentSession still points to it.
            _realm.Write( () =>
            {
                _realm.RemoveAll<UmlagerungEntity>();
                _realm.RemoveAll<UmlagerungPositionEntity>();
                _realm.RemoveAll<LagerortEntity>();
                _realm.RemoveAll<ArtikelScanEntity>();
                _realm.RemoveAll<DataMatrixCodeEntity>();

                CurrentSession = null;
            } );
        }

        /// <inheritdoc/>
        public override void Reset()
        {
            // Removes the same session types as CancelSession but without its open-session check;
            // articles and barcodes are left in place.
            _realm.Write( () =>
            {
                _realm.RemoveAll<UmlagerungEntity>();
                _realm.RemoveAll<UmlagerungPositionEntity>();
                _realm.RemoveAll<LagerortEntity>();
                _realm.RemoveAll<ArtikelScanEntity>();
                _realm.RemoveAll<DataMatrixCodeEntity>();

                CurrentSession = null;
            } );
        }
        #endregion
    }
}
