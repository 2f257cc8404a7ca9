/*
 * Serializable exception that always wraps an inner exception, building a German message from the
 * calling member's name unless one is given.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SellaNia.Services
{
    [Serializable]
    public class AIT2WCFClientCreationException : Exception
    {
        /// <summary>
        /// callerName is filled in at the call site, so a call from CreateClient yields "Fehler
        /// beim Erstellen eines 'CreateClient'."
        /// </summary>
        public AIT2WCFClientCreationException(Exception ex, [CallerMemberName] String callerName = "") : this("Fehler beim Erstellen eines '" + callerName + "'.", ex)
        {
        }

        public AIT2WCFClientCreationException(String msg, Exception ex) : base(msg, ex)
        {
        }

        public AIT2WCFClientCreationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
