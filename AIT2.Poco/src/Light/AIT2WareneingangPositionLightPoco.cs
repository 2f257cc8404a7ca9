/*
 * One Wareneingang line holds an article number or a barcode, a required quantity and an optional
 * expiry date. It also lists the individual scans, each with its own count.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2WareneingangPositionLightPoco
    {
        [DataMember]
        public virtual int? ArtikelTypNr { get; set; }
        [DataMember]
        public virtual AIT2StrichcodeLightPoco Strichcode { get; set; }
        [DataMember]
        public virtual int Menge { get; set; }
        [DataMember]
        public virtual DateTime? Verfalldatum { get; set; }
        [DataMember]
        public virtual List<AIT2ArtikelScanPoco> Scans { get; set; }
    }
}
