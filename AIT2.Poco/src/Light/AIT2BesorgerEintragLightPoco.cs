/*
 * One Besorger entry attached to an article; a non-empty list of these makes
 * AIT2ArtikelLightPoco.IsBesorger true. The entry is identified by the pair KopfNr and PosNr, both
 * marked Key, and its other fields are optional.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2BesorgerEintragLightPoco
    {
        [DataMember, Key]
        public virtual string KopfNr { get; set; }
        [DataMember, Key]
        public virtual int PosNr { get; set; }
        [DataMember]
        public virtual DateTime? Datum { get; set; }
        [DataMember]
        public virtual int? Menge { get; set; }
        [DataMember]
        public virtual int? GpNr { get; set; }
        [DataMember]
        public virtual string Vorname { get; set; }
        [DataMember]
        public virtual string Nachname { get; set; }
    }
}
