/*
 * An Exception subclass without its own state: its constructors forward message, inner exception
 * or serialized data to Exception and add nothing.
 */
using System;
using System.Runtime.Serialization;

namespace VelviTix.Exceptions
{
    [Serializable]
    public class AIT2OfflineModusException : Exception
    {

        public AIT2OfflineModusException()
        {
        }

        /// <summary>
        /// The given text becomes Message; no inner exception is set, so InnerException stays null.
        /// </summary>
        public AIT2OfflineModusException(string message)
            : base(message)
        {
        }

        public AIT2OfflineModusException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected AIT2OfflineModusException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
