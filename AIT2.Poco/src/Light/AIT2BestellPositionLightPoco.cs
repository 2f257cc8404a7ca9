/*
 * One line of AIT2BestellungLightPoco.Positionen. Only the position number is non-nullable, so
 * article number and quantity may be absent.
 */
using System.Runtime.Serialization;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2BestellPositionLightPoco
    {
        [DataMember]
        public virtual int VorgangsPositionNummer { get; set; }
        [DataMember]
        public virtual int? ArtikelTypNr { get; set; }
        [DataMember]
        public virtual int? Menge { get; set; }
        [DataMember]
        public virtual string Notiz { get; set; }
    }
}
