/*
 * Opens one Realm database per service and gives derived services shared ways to empty it. A
 * service either names its database, which becomes a configuration with the helper's extension
 * appended, or passes a configuration directly. A failure to open is logged and rethrown. Reset
 * empties the whole database in one write transaction, and ResetArtikel removes only article,
 * barcode and Besorger objects. The InTransaction variants do the same removals inside a write
 * transaction the caller has already opened.
 */
using DalsaVia.Persistence;

using BDS.Logging.Context;

using Microsoft.Extensions.Logging;

using Polly;

using Realms;

using System;

namespace DalsaVia.Services.Base
{
    public abstract class RealmService
    {
        protected readonly Realm _realm;

        public string RealmName { get; private set; }

        public RealmService( ILogger logger, string realmName ) : this( logger, RealmHelper.CreateConfiguration( realmName + RealmHelper.EXT ) )
        {
            // Set only on this path; a service built from a configuration keeps RealmName null.
            RealmName = realmName;
        }

        public RealmService( ILogger logger, RealmConfiguration config )
        {
            try
            {
                _realm = Realm.GetInstance( config );
            }
            catch( Exception ex )
            {
                logger.LogError( ex, "Realm Instance konnte nicht erzeugt werden." );
                throw ex;
            }
        }

        public virtual void Reset()
        {
            _realm.Write( () =>
            {
                ResetInTransaction( _realm );
            } );
        }

        protected void ResetInTransaction( Realm realm )
        {
            realm.RemoveAll();
        }

        protected void ResetArtikel()
        {
            _realm.Write( () =>
            {
                ResetArtikelInTransaction( _realm );
            } );
        }

        protected void ResetArtikelInTransaction( Realm realm )
        {
            realm.RemoveAll<ArtikelEntity>();
            realm.RemoveAll<StrichcodeEntity>();
            realm.RemoveAll<BesorgerEntity>();
        }
    }
}
