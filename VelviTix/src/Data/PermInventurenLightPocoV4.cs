/*
 * Same as PermInventurenLightPocoV3, but Artikel holds AIT2ArtikelLightPocoV3 with IsLagerArtikel;
 * AIT2ArtikelLightPocoV3.ToV2 maps each entry to V3's article type.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;

namespace VelviTix.Data
{
	[DataContract]
	public class PermInventurenLightPocoV4
	{
		[DataMember]
        public List<PermInventurLightPocoV2> Inventuren { get; set; }

		[DataMember]
		public virtual List<AIT2ArtikelLightPocoV3> Artikel { get; set; }
        [DataMember]
        public List<LagerorteLightPocoV2> Lagerorte { get; set; }
	}
}
