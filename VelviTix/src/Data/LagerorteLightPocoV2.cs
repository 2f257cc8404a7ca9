/*
 * Adds a Kuerzel string to LagerorteLightPocoV1 and inherits its serialized ID and Name members.
 */
using System.Runtime.Serialization;
namespace VelviTix.Data
{
	[DataContract]
	public class LagerorteLightPocoV2 : LagerorteLightPocoV1
	{
        [DataMember]
        public string Kuerzel { get; set; }
	}
}
