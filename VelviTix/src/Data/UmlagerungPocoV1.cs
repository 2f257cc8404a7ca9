/*
 * Data contract naming a LagerorteLightPocoV3 location and a sequence of ArtikelNr and Amount
 * pairs. A lazily built sequence assigned to UmlagerungInformation is enumerated only when
 * serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace VelviTix.Data
{
	[DataContract]
	public class UmlagerungPocoV1
	{
		[DataMember]
		public LagerorteLightPocoV3 Lagerort { get; set; }

		[DataMember]
		public IEnumerable<AIT2ArtikelLightUmlagerungInfoPocoV1> UmlagerungInformation { get; set; }
	}
}
