/*
 * Data contract for an article's stock: a keyed ArtikelTypNr, an integer GesamtLagerstand and a
 * list of per-location AIT2LagerstandLightPocoV1 entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelviTix.Data
{
    [DataContract]
    public class AIT2LagerstaendeLightPocoV1
    {
        /// <summary>
        /// The [Key] attribute marks ArtikelTypNr as the identifying member for any framework that
        /// reads DataAnnotations.
        /// </summary>
        [DataMember]
        [Key]
        public virtual int ArtikelTypNr { get; set; }
        [DataMember]
        public int GesamtLagerstand { get; set; }

        [DataMember]
        public List<AIT2LagerstandLightPocoV1> List { get; set; }
    }
}
