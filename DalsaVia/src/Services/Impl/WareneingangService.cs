/*
 * Runs a goods-receipt session: confirmed orders are fetched from the server, stored locally with
 * the articles they need, and later sent back as a goods receipt. FindBestellungen and
 * SubmitSession run their remote calls on background tasks and turn server failures into
 * RemoteException through ExceptionHandler. CurrentSession is restored from the Realm at
 * construction. It must be null to create a session and set to submit or cancel one. Submitting or
 * cancelling ends in Reset, which empties the whole database.
 */
using VelviTix.Service.current;

using DalsaVia.Helper;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services.Base;
using DalsaVia.Services.Exceptions;

using Microsoft.Extensions.Logging;
using Polly;
using Realms;

using VelviTix.Data;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalsaVia.Services.Impl
{
    public class WareneingangService : RealmService, IWareneingangService
    {
        private readonly ILogger _logger;
        private readonly IAIT2WareneingangsLightServiceQuery _queryService;
        private readonly IAIT2WareneingangsLightServiceCommand _commandService;

        public WareneingangEntity CurrentSession { get; private set; }

        public WareneingangService( ILogger<IWareneingangService> logger,
                                    IAIT2WareneingangsLightServiceQuery queryService,
                                    IAIT2WareneingangsLightServiceCommand commandService ) : base( logger, RealmHelper.WARENEINGANG )
        {
            _logger = logger;
            _queryService = queryService;
            _commandService = commandService;

            // Throws if more than one WareneingangEntity is stored; null means there is no open
            // session.
            CurrentSession = _realm.All<WareneingangEntity>().SingleOrDefault();
        }

        public Task<Tuple<List<AIT2.Poco.Light.AIT2BestellungLightPocoV2>, List<VelviTix.Data.AIT2ArtikelLightPocoV3>>> FindBestellungen()
        {
            return Task.Factory.StartNew( () =>
            {
                // The query result's two lists are returned as a pair, orders first, so they can
                // be passed to CreateSession as they are.
                return ExceptionHandler.WrapInRemoteExceptionWithUserMsg( "beim Abfragen der Bestellungen" )
                              .Execute( () =>
                              {
                                  var result = _queryService.GetBestaetigteBestellungen();

                                  return Tuple.Create( result.Bestellungen, result.Artikel );
                              } );
            } );
        }

        public void CreateSession( List<AIT2.Poco.Light.AIT2BestellungLightPocoV2> bestellungen, List<VelviTix.Data.AIT2ArtikelLightPocoV3> artikel )
        {
            if( CurrentSession is object )
            {
                throw new InvalidOperationException( "Es ist bereits eine offene Sitzung vorhanden!" );
            }

            // Removes articles, barcodes and Besorger objects left over from earlier sessions in a
            // separate transaction.
            ResetArtikel();

            var session = new WareneingangEntity
            {
                Guid = Guid.NewGuid().ToString(),
            };

            foreach( var bestellung in bestellungen )
            {
                session.Bestellungen.Add( bestellung.ToEntity() );
            }

            // Unnötige Artikel ausfiltern
            foreach( var a in artikel
                            .Where( a => bestellungen
                                            .Any( b => b.Positionen
                                                        .Any( p => p.ArtikelTypNr == a.ArtikelTypNr ) ) ) )
            {
                // Reached only for articles whose ArtikelTypNr appears in a position of at least
                // one order. With positions of types 5 and 7 and articles 5, 6 and 7, only 5 and 7
                // are added; with no orders, none is.
                session.Artikel.Add( a.ToEntity() );
            }

            // The session with its orders and articles is stored in one write transaction; before
            // this it exists only in memory.
            _realm.Write( () =>
            {
                _realm.Add( session, update: false );
            } );

            CurrentSession = session;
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

            // Mapped before the background task so the task works only on the plain copy.
            var poco = CurrentSession.ToPoco();

            await Task.Factory.StartNew( () =>
            {
                var errorMsg = "bei der Verarbeitung des Wareneingangs";

                // Innermost policy: argument, format and data-store write errors are turned into
                // RemoteException here, and other failures pass on to the shared policies.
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
                        _commandService.CreateWareneingang( poco );
                    } );
            } );

            // Reached only if the server call succeeded; otherwise the completed session stays
            // stored.
            Reset();
        }

        public void CancelSession()
        {
            if( CurrentSession is null )
            {
                throw new InvalidOperationException( "Es ist keine offene Sitzung vorhanden!" );
            }

            Reset();
        }

        public override void Reset()
        {
            // Runs in its own transaction before base.Reset removes every object in the Realm in a
            // second one, after which CurrentSession is cleared.
            ResetArtikel();

            base.Reset();

            CurrentSession = null;
        }
    }
}
