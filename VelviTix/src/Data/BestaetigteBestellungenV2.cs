/*
 * Same as BestaetigteBestellungenV1, except that Bestellungen holds AIT2BestellungLightPocoV2
 * entries; Artikel still uses the base article contract.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;
namespace VelviTix.Data
{
	[DataContract]
	public class BestaetigteBestellungenV2
	{
		[DataMember]
		public virtual List<AIT2BestellungLightPocoV2> Bestellungen { get; set; }
		[DataMember]
		public virtual List<AIT2ArtikelLightPoco> Artikel { get; set; }
	}
}
