/*
 * Same as BestaetigteBestellungenV2, but Artikel holds AIT2ArtikelLightPocoV2, which
 * AIT2ArtikelLightPocoV2.ToV1 can reduce to V2's article type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;
namespace VelviTix.Data
{
	[DataContract]
	public class BestaetigteBestellungenV3
	{
		[DataMember]
		public virtual List<AIT2BestellungLightPocoV2> Bestellungen { get; set; }
		[DataMember]
		public virtual List<AIT2ArtikelLightPocoV2> Artikel { get; set; }
	}
}
