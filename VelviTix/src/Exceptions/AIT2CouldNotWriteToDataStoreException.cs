/*
 * Defines a serializable exception that carries no state beyond Exception; each constructor only
 * forwards its arguments to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

namespace VelviTix.Exceptions
{
    [Serializable]
    public class AIT2CouldNotWriteToDataStoreException : Exception
    {

        public AIT2CouldNotWriteToDataStoreException()
        {
        }

        public AIT2CouldNotWriteToDataStoreException(string message)
            : base(message)
        {
        }

        public AIT2CouldNotWriteToDataStoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores the exception from serialized data, which the Serializable attribute above
        /// relies on.
        /// </summary>
        protected AIT2CouldNotWriteToDataStoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
