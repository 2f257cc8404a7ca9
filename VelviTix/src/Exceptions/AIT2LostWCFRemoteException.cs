/*
 * A separate Exception subtype that can be caught on its own; it stores nothing extra and hands
 * every constructor argument to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace VelviTix.Exceptions
{
    [Serializable]
    public class AIT2LostWCFRemoteException : Exception
    {

        /// <summary>
        /// Leaves Message at the default text supplied by Exception.
        /// </summary>
        public AIT2LostWCFRemoteException()
        {
        }

        public AIT2LostWCFRemoteException(string message)
            : base(message)
        {
        }

        public AIT2LostWCFRemoteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected AIT2LostWCFRemoteException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
