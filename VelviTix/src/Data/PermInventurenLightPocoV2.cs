/*
 * Result of the v5 GetPermanenteInventuren: the PermInventurLightPocoV2 lists, base articles, and
 * one shared Lagerorte list of LagerorteLightPocoV2 in place of V1's per-list locations.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;
namespace VelviTix.Data
{
	[DataContract]
	public class PermInventurenLightPocoV2
	{
		[DataMember]
        public List<PermInventurLightPocoV2> Inventuren { get; set; }

		[DataMember]
		public virtual List<AIT2ArtikelLightPoco> Artikel { get; set; }
        [DataMember]
        public List<LagerorteLightPocoV2> Lagerorte { get; set; }
	}
}
