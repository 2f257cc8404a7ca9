/*
 * Container for a confirmed-orders query result: a list of AIT2BestellungLightPoco entries next to
 * a list of base AIT2ArtikelLightPoco articles.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;
namespace VelviTix.Data
{
	[DataContract]
	public class BestaetigteBestellungenV1
	{
		[DataMember]
		public virtual List<AIT2BestellungLightPoco> Bestellungen { get; set; }
		[DataMember]
		public virtual List<AIT2ArtikelLightPoco> Artikel { get; set; }
	}
}
