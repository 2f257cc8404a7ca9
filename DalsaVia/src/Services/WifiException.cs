/*
 * Defines a serializable Wi-Fi exception that has no parameterless constructor, so direct
 * construction needs a message.
 */
using System;
using System.Runtime.Serialization;

namespace DalsaVia.Services
{
    [Serializable]
    public class WifiException : Exception
    {
        public WifiException(string message) : base(message)
        {
        }

        public WifiException(string message, Exception innerEx) : base(message, innerEx)
        {
        }

        /// <summary>
        /// This deserialization constructor is public, while the one in NotConnectedToWifiException
        /// is protected.
        /// </summary>
        public WifiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
