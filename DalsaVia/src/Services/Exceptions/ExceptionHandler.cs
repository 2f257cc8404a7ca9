/*
 * Turns server-side exceptions into RemoteException with a German message the user can read. Each
 * policy is a Polly Retry with one attempt whose retry callback throws, so the first matching
 * exception is replaced rather than the call being repeated. WrapInRemoteExceptionWithUserMsg
 * places the three shared static policies for a starting, failed or lost server around a general
 * policy for faults, offline mode and configuration errors. The general policy's message includes
 * the text the caller passes in.
 */
using SellaNia.Exceptions;

using VelviTix.Exceptions;

using Polly;

using System.ServiceModel;
using VelviTix.Service;

namespace DalsaVia.Services.Exceptions
{
    public static class ExceptionHandler
    {
        #region Frames
        /// <summary>
        /// The last argument is innermost and sees an exception first. A RemoteException it throws
        /// is not handled by the outer three, so it reaches the caller unchanged. Callers can Wrap
        /// further policies inside the result.
        /// </summary>
        public static Policy WrapInRemoteExceptionWithUserMsg( string msg )
        {
            // Komposition
            return Policy.Wrap(
                wrapAIT2LostWCFRemote,
                wrapAIT2DataServiceNotReady,
                wrapAIT2DataServiceLoading,
            
            Policy
                    .Handle<FaultException>()
                    .Or<AIT2OfflineModusException>()
                    .Or<AIT2DataServiceConfigurationException>()
                    .Retry( 1, ( ex, count ) =>
                    {
                        throw new RemoteException( $"Am Server ist ein Fehler {msg} aufgetreten.\n\nSollte dies wiederholt auftreten, wenden Sie sich bitte an Ihren Bridalin-Kundenbetreuer.", ex );
                    } ) );
        }

        // Abfangen, wenn der DataService noch dabei ist die Datenbank zu aktualisieren
        public static readonly Policy wrapAIT2DataServiceLoading = Policy
            .Handle<AIT2DataServiceLoadingException>()
            .Retry( 1, ( ex, count ) =>
            {
                throw new RemoteException( $"Der Server startet gerade und ist noch nicht bereit.\n\nVersuchen Sie es in wenigen Minuten erneut.", ex );
            } );

        // Abfangen wenn der DataService nach dem Start im Fehlerstatus ist
        public static readonly Policy wrapAIT2DataServiceNotReady = Policy
            .Handle<AIT2DataServiceNotReadyException>()
            .Retry( 1, ( ex, count ) =>
            {
                throw new RemoteException( $"Der Server kann derzeit keine Anfragen entgegennehmen.\n\nVersuchen Sie es später erneut.", ex );
            } );

        // Abfangen, wenn der WCF-Host während einer Anfrage offline gegangen ist
        public static readonly Policy wrapAIT2LostWCFRemote = Policy
            .Handle<AIT2LostWCFRemoteException>()
            .Retry( 1, ( ex, count ) =>
            {
                throw new RemoteException( $"Die Verbindung zum Server wurde unterbrochen.\n\nMöglicherweise ist das WLAN-Signal gerade zu schwach. Versuchen Sie es später erneut.", ex );
            } );
        #endregion
    }
}
