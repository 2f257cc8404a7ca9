/*
 * Defines a serializable exception for a missing Wi-Fi connection, with the usual empty, message,
 * inner-exception and deserialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace DalsaVia.Services
{
    [Serializable]
    public class NotConnectedToWifiException : Exception
    {
        public NotConnectedToWifiException()
        {
        }

        public NotConnectedToWifiException(string message) : base(message)
        {
        }

        public NotConnectedToWifiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, and the base class restores its message and
        /// inner exception.
        /// </summary>
        protected NotConnectedToWifiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
