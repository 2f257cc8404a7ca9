/*
 * Defines a serializable exception type whose constructors hand the message and inner exception to
 * the base Exception; one overload supplies a fixed German message instead of taking one from the
 * caller.
 */
using System;

namespace SellaNia.Exceptions
{
    [Serializable]
    public class AIT2RemoteLostWCFRemoteException : Exception
    {
        public AIT2RemoteLostWCFRemoteException()
        {

        }

        public AIT2RemoteLostWCFRemoteException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Wraps an underlying failure with a fixed German message saying the server query failed,
        /// so callers need only pass the cause.
        /// </summary>
        public AIT2RemoteLostWCFRemoteException(Exception innerException)
            : base("Abfrage zum Server fehlgeschlagen.", innerException)
        {

        }

        public AIT2RemoteLostWCFRemoteException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

        protected AIT2RemoteLostWCFRemoteException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }
}
