/*
 * Exception raised when no version offered by the server is supported. It carries an optional
 * supported version and the server's version list for each of two services, StatusLightService and
 * LightService. The four values survive binary serialization because GetObjectData writes them
 * under fixed keys and the protected constructor reads them back under the same keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DalsaVia.Services
{
    [Serializable]
    public class NotSupportedVersionException : Exception
    {
        public int? StatusLightServiceSupportedVersion { get; private set; }
        public List<int> StatusLightServiceServerVersions { get; private set; }

        public int? LightServiceSupportedVersion { get; private set; }
        public List<int> LightServiceServerVersions { get; private set; }

        /// <summary>
        /// All four arguments default to null, so a caller fills only the service whose check
        /// failed, and the fixed message does not list any versions.
        /// </summary>
        public NotSupportedVersionException(
            int? statusLightServiceSupportedVersion = null, List<int> statusLightServiceServerVersions = null,
            int? lightServiceSupportedVersion = null, List<int> lightServiceServerVersions = null) : base("Keine vom Server angebotene Version wird unterstützt.")
        {
            StatusLightServiceSupportedVersion = statusLightServiceSupportedVersion;
            StatusLightServiceServerVersions = statusLightServiceServerVersions;
            LightServiceSupportedVersion = lightServiceSupportedVersion;
            LightServiceServerVersions = lightServiceServerVersions;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base data is written first, then the four fields; each key must match the one read
            // in the protected constructor, or GetValue throws during deserialization.
            base.GetObjectData(info, context);
            info.AddValue("StatusLightServiceSupportedVersion", StatusLightServiceSupportedVersion, typeof(int?));
            info.AddValue("StatusLightServiceServerVersions", StatusLightServiceServerVersions, typeof(List<int>));
            info.AddValue("LightServiceSupportedVersion", LightServiceSupportedVersion, typeof(int?));
            info.AddValue("LightServiceServerVersions", LightServiceServerVersions, typeof(List<int>));
        }

        protected NotSupportedVersionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The casts mirror the types passed to AddValue, so a null int? or list reads back as
            // null.
            StatusLightServiceSupportedVersion = (int?)info.GetValue("StatusLightServiceSupportedVersion", typeof(int?));
            StatusLightServiceServerVersions = (List<int>)info.GetValue("StatusLightServiceServerVersions", typeof(List<int>));

            LightServiceSupportedVersion = (int?)info.GetValue("LightServiceSupportedVersion", typeof(int?));
            LightServiceServerVersions = (List<int>)info.GetValue("LightServiceServerVersions", typeof(List<int>));
        }
    }
}
