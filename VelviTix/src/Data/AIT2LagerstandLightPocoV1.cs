/*
 * Data contract for one location's stock of an article: a keyed LagerorteLightPocoV2 location, two
 * boolean flags and the integer Lagerstand. The key is the location object itself rather than a
 * scalar.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelviTix.Data
{
    [DataContract]
    public class AIT2LagerstandLightPocoV1
    {
        [DataMember]
        [Key]
        public LagerorteLightPocoV2 Lagerort { get; set; }
        [DataMember]
        public bool IsDefaultLagerortForArtikel { get; set; }
        [DataMember]
        public bool IsAutoCreatedNotRemoved { get; set; }

        [DataMember]
        public int Lagerstand { get; set; }
    }
}
