/*
 * Data contract for one Erfassungsliste entry of PermInventurLightPocoV1: a SortierIndex, a
 * nullable ArtikelTypNr, a LagerorteLightPocoV1 location and the integer Menge.
 */
using System.Runtime.Serialization;

namespace VelviTix.Data
{
    [DataContract]
    public class PermInventurErfassungslisteLightPocoV1
    {
        [DataMember]
        public int SortierIndex { get; set; }
        [DataMember]
        public int? ArtikelTypNr { get; set; }
        [DataMember]
        public LagerorteLightPocoV1 Lagerort { get; set; }

        [DataMember]
        public int Menge { get; set; }

    }
}
