/*
 * Exception for a Wi-Fi system operation that failed on one or more networks. It appends the SSIDs
 * to its message, exposes them read-only, and carries them through serialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace DalsaVia.Services
{
    [Serializable]
    public class WifiSystemCRUDException : Exception
    {

        public ReadOnlyCollection<string> Ssids { get; private set; }

        /// <summary>
        /// A single SSID is wrapped in a one-element array and passed on.
        /// </summary>
        public WifiSystemCRUDException(string message, string ssid) : this(message, (new[] { ssid })) { }

        /// <summary>
        /// For example, message "Failed." with A and B gives "Failed. SSIDs: A, B". A null list
        /// throws in string.Join, and the read-only wrapper shows later changes to the passed list.
        /// </summary>
        public WifiSystemCRUDException(string message, IList<string> ssids) : base(message + " SSIDs: " + string.Join(", ", ssids))
        {
            Ssids = new ReadOnlyCollection<string>(ssids);
        }

        public WifiSystemCRUDException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Ssids = (ReadOnlyCollection<string>)info.GetValue(nameof(Ssids), typeof(ReadOnlyCollection<string>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Ssids), Ssids, typeof(ReadOnlyCollection<string>));
        }
    }
}
