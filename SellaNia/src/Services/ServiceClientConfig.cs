/*
 * Holds two process-wide callbacks for the service clients, one for an endpoint not found at
 * creation and one for a lost connection; assigning null restores each one's default.
 */
using System;
using System.ServiceModel;

namespace SellaNia.Services
{

    public static class ServiceClientConfig
    {
        public delegate bool HandleCreationEndpointNotFoundEx(EndpointNotFoundException ex, int tryNumber);
        public delegate void HandleLostConnection(Exception ex);

        /// <summary>
        /// The default handler throws the given exception again.
        /// </summary>
        static HandleCreationEndpointNotFoundEx _defaultClientCreationErrorHandler = (EndpointNotFoundException ex, int tryNumber) => { throw ex; };

        /// <summary>
        /// Volatile, so a handler set on one thread is seen by calls on other threads without a
        /// lock.
        /// </summary>
        static volatile HandleCreationEndpointNotFoundEx _clientCreationErrorHandler = _defaultClientCreationErrorHandler;

        public static HandleCreationEndpointNotFoundEx ClientCreationErrorHandler
        {
            get
            {
                return _clientCreationErrorHandler;
            }
            set
            {
                // Null restores the default handler, so reading the property never yields null.
                if (value != null)
                {
                    _clientCreationErrorHandler = value;
                }
                else
                {
                    _clientCreationErrorHandler = _defaultClientCreationErrorHandler;
                }
            }
        }

        /// <summary>
        /// The default does nothing, so a lost connection surfaces only as the exception the client
        /// throws afterwards.
        /// </summary>
        static HandleLostConnection _defaultLostConnectionHandler = (Exception ex) => { return; };

        static volatile HandleLostConnection _lostConnectionHandler = _defaultLostConnectionHandler;
        public static HandleLostConnection LostConnectionHandler
        {
            get
            {
                return _lostConnectionHandler;
            }
            set
            {
                // Null restores the default, so clients can call the handler without a null check.
                if (value != null)
                {
                    _lostConnectionHandler = value;
                }
                else
                {
                    _lostConnectionHandler = _defaultLostConnectionHandler;
                }
            }
        }
    }
}
