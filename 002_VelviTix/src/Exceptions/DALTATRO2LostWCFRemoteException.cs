using System;
using System.Runtime.Serialization;

namespace VelviTix.Exceptions
{
    [Serializable]
    public class DALTATRO2LostWCFRemoteException : Exception
    {

        public DALTATRO2LostWCFRemoteException()
        {
        }

        public DALTATRO2LostWCFRemoteException(string message)
            : base(message)
        {
        }

        public DALTATRO2LostWCFRemoteException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Keep this protected so derived exceptions can chain to it from their own serialization
        /// constructors.
        /// </summary>
        protected DALTATRO2LostWCFRemoteException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
