/*
 * Serializable exception type with no state of its own; each constructor forwards its arguments
 * unchanged to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace SellaNia.Exceptions
{
    [Serializable]
    public class AIT2DataServiceConfigurationException : Exception
    {
        public AIT2DataServiceConfigurationException()
        {
        }

        public AIT2DataServiceConfigurationException(string message) : base(message)
        {
        }

        public AIT2DataServiceConfigurationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization constructor; info and context go straight to Exception, which restores
        /// the stored message and inner exception.
        /// </summary>
        protected AIT2DataServiceConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
