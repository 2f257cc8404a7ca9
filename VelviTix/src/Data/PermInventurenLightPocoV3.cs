/*
 * Same as PermInventurenLightPocoV2, except that Artikel holds AIT2ArtikelLightPocoV2 with
 * Arzneityp and TaxKennzeichen. Each entry can be reduced with ToV1 to V2's article type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;

namespace VelviTix.Data
{
	[DataContract]
	public class PermInventurenLightPocoV3
	{
		[DataMember]
        public List<PermInventurLightPocoV2> Inventuren { get; set; }

		[DataMember]
		public virtual List<AIT2ArtikelLightPocoV2> Artikel { get; set; }
        [DataMember]
        public List<LagerorteLightPocoV2> Lagerorte { get; set; }
	}
}
