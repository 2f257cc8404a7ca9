/*
 * Serializable data contract carrying an integer Betriebsnummer and a string ApothekenName, both
 * exchanged as data members.
 */
using System.Runtime.Serialization;

namespace VelviTix.Data
{
    [DataContract]
    public class AIT2ApothekenInfoLightPocoV1
    {
        [DataMember]
        public int      Betriebsnummer { get; set; }
        [DataMember]
        public string   ApothekenName  { get; set; }
    }
}
