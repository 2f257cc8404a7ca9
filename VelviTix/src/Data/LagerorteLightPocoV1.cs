/*
 * Data contract holding string ID and Name members; LagerorteLightPocoV2 derives from it.
 */
using System.Runtime.Serialization;
namespace VelviTix.Data
{
	[DataContract]
	public class LagerorteLightPocoV1
	{
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public string Name { get; set; }
	}
}
