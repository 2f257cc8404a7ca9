/*
 * Identical in shape to AIT2LagerstandLightPocoV1, except that Lagerort is a LagerorteLightPocoV3.
 * That type adds IsVorrat and does not derive from the older location types.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelviTix.Data
{
    [DataContract]
    public class AIT2LagerstandLightPocoV2
    {
        [DataMember]
        [Key]
        public LagerorteLightPocoV3 Lagerort { get; set; }
        [DataMember]
        public bool IsDefaultLagerortForArtikel { get; set; }
        [DataMember]
        public bool IsAutoCreatedNotRemoved { get; set; }

        [DataMember]
        public int Lagerstand { get; set; }
    }
}
