using System.Runtime.Serialization;

namespace VelviTix.Data
{
    /// <summary>
    /// A V2 count line with a capture flag and the previous quantity.
    /// </summary>
    [DataContract]
    public class PermInventurErfassungslisteLightPocoV2
    {
        [DataMember]
        public int SortierIndex { get; set; }
        [DataMember]
        public int? ArtikelTypNr { get; set; }
        [DataMember]
        public LagerorteLightPocoV2 Lagerort { get; set; }

        [DataMember]
        public bool Erfasst { get; set; }
        [DataMember]
        public int Menge { get; set; }
        // provide back info for Ziffer f) Konsistenzprüfung
        // waehrend inventur, to check on server backend side whether there has been a correction by
        // another client connetct
        [DataMember]
        public int MengeAlt { get; set; }
    }
}
