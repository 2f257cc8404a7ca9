/*
 * Standalone data contract that repeats ID, Name and Kuerzel and adds IsVorrat. Because it does
 * not inherit from LagerorteLightPocoV2, it cannot be passed where that type is expected.
 */
using System.Runtime.Serialization;
namespace VelviTix.Data
{
	[DataContract]
	public class LagerorteLightPocoV3
	{
		[DataMember]
		public string ID { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Kuerzel { get; set; }
		[DataMember]
		public bool IsVorrat { get; set; }
	}
}
