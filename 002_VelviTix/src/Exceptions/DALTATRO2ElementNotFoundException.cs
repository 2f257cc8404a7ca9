using System;
using System.Runtime.Serialization;

namespace VelviTix.Exceptions
{
    [Serializable]
    public class DALTATRO2ElementNotFoundException : Exception
    {

        public DALTATRO2ElementNotFoundException()
        {
        }

        public DALTATRO2ElementNotFoundException(string message)
            : base(message)
        {
        }

        public DALTATRO2ElementNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Without this constructor, deserializing this exception throws instead of rebuilding it.
        /// </summary>
        protected DALTATRO2ElementNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
