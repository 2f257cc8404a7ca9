/*
 * An exception marked obsolete in favour of AIT2CouldNotWriteToDataStoreException, so the compiler
 * warns where it is used; it adds no members and passes each constructor's arguments on to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace VelviTix.Service.v1
{
    [Serializable]
    [Obsolete("In API Version 3 wurde AIT2CouldNotWriteToDataStoreException eingführt welche anstatt verwendet werden soll.")]
    public class AIT2CouldNotWriteWareneingangToDataStoreException : Exception
    {

        public AIT2CouldNotWriteWareneingangToDataStoreException()
        {
        }

        public AIT2CouldNotWriteWareneingangToDataStoreException(string message)
            : base(message)
        {
        }

        public AIT2CouldNotWriteWareneingangToDataStoreException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Along with the Serializable attribute, this constructor lets instances be rebuilt from
        /// serialized data.
        /// </summary>
        protected AIT2CouldNotWriteWareneingangToDataStoreException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
