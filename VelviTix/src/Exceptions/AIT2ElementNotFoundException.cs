/*
 * Declares an exception type with no members of its own beyond Exception; every constructor passes
 * its arguments unchanged to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace VelviTix.Exceptions
{
    [Serializable]
    public class AIT2ElementNotFoundException : Exception
    {

        public AIT2ElementNotFoundException()
        {
        }

        public AIT2ElementNotFoundException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the caught cause as InnerException so its stack trace is kept with this error.
        /// </summary>
        public AIT2ElementNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected AIT2ElementNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
