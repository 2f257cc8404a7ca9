using System;
using System.Runtime.Serialization;

namespace VelviTix.Exceptions
{
    [Serializable]
    public class DALTATRO2OfflineModusException : Exception
    {

        public DALTATRO2OfflineModusException()
        {
        }

        public DALTATRO2OfflineModusException(string message)
            : base(message)
        {
        }

        public DALTATRO2OfflineModusException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the message and inner exception from info; a derived type must chain here to
        /// deserialize.
        /// </summary>
        protected DALTATRO2OfflineModusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
