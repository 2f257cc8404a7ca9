/*
 * Same as BestaetigteBestellungenV3, but Artikel holds AIT2ArtikelLightPocoV3;
 * AIT2ArtikelLightPocoV3.ToV2 maps each entry down to V3's article type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;

namespace VelviTix.Data
{
	[DataContract]
	public class BestaetigteBestellungenV4
	{
		[DataMember]
		public virtual List<AIT2BestellungLightPocoV2> Bestellungen { get; set; }
		[DataMember]
		public virtual List<AIT2ArtikelLightPocoV3> Artikel { get; set; }
	}
}
