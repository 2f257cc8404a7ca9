/*
 * Class pairing an integer PZN with an integer Menge, both marked as data members.
 */
using System.Runtime.Serialization;
namespace VelviTix.Data
{
    public class NachbestellungInfoLightPocoV1
    {
        [DataMember]
        public virtual int PZN { get; set; }

        [DataMember]
        public virtual int Menge { get; set; }
    }
}
