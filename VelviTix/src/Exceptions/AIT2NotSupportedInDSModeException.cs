/*
 * Exception that records the AIT2DataServiceModeEnum value in which an operation was refused; the
 * v6 article command operations declare it as a fault. GetObjectData writes ServerMode under the
 * "ServerMode" key, and the protected serialization constructor reads it back under the same key.
 * Both key strings must match, or deserialization throws.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using AIT2.Poco.Tools;
namespace VelviTix.Exceptions
{
    [Serializable]
    [KnownType( typeof( AIT2DataServiceModeEnum ) )]
    public class AIT2NotSupportedInDSModeException : Exception
    {
        public AIT2DataServiceModeEnum ServerMode { get; set; }

        /// <summary>
        /// Message keeps the Exception default text and InnerException stays null.
        /// </summary>
        public AIT2NotSupportedInDSModeException( AIT2DataServiceModeEnum serverMode )
        {
            ServerMode = serverMode;
        }

        public AIT2NotSupportedInDSModeException( AIT2DataServiceModeEnum serverMode, string message ) : this( serverMode, message, null )
        {
        }

        /// <summary>
        /// The two-argument constructor delegates here with a null innerException.
        /// </summary>
        public AIT2NotSupportedInDSModeException( AIT2DataServiceModeEnum serverMode, string message,
                                          Exception innerException ) : base( message, innerException )
        {
            ServerMode = serverMode;
        }

        protected AIT2NotSupportedInDSModeException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            ServerMode = (AIT2DataServiceModeEnum)info.GetValue( "ServerMode", typeof( AIT2DataServiceModeEnum ) );
        }

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            info.AddValue( "ServerMode", ServerMode );
        }
    }
}
