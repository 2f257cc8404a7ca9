using System;
using System.Runtime.Serialization;

namespace VelviTix.Service.v1
{
    [Serializable]
    [Obsolete("In API Version 3 wurde DALTATRO2CouldNotWriteToDataStoreException eingführt welche anstatt verwendet werden soll.")]
    public class DALTATRO2CouldNotWriteWareneingangToDataStoreException : Exception
    {

        public DALTATRO2CouldNotWriteWareneingangToDataStoreException()
        {
        }

        public DALTATRO2CouldNotWriteWareneingangToDataStoreException(string message)
            : base(message)
        {
        }

        public DALTATRO2CouldNotWriteWareneingangToDataStoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialized data records this type's full name, so moving it out of this namespace stops
        /// old data from deserializing.
        /// </summary>
        protected DALTATRO2CouldNotWriteWareneingangToDataStoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
