/*
 * Same shape as the V1 stock contract, but it adds a nullable VerkaufsLagerKapazitaet, where null
 * means no value was sent. Its list entries are AIT2LagerstandLightPocoV2, whose Lagerort is a
 * LagerorteLightPocoV3.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelviTix.Data
{
    [DataContract]
    public class AIT2LagerstaendeLightPocoV2
    {
        [DataMember]
        [Key]
        public virtual int ArtikelTypNr { get; set; }
        [DataMember]
        public int GesamtLagerstand { get; set; }
        [DataMember]
        public int? VerkaufsLagerKapazitaet { get; set; }

        [DataMember]
        public List<AIT2LagerstandLightPocoV2> List { get; set; }
    }
}
