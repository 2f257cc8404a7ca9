/*
 * Result of the v4 GetPermanenteInventuren: the PermInventurLightPocoV1 lists alongside a list of
 * base article contracts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;
namespace VelviTix.Data
{
	[DataContract]
	public class PermInventurenLightPocoV1
	{
		[DataMember]
        public List<PermInventurLightPocoV1> Inventuren { get; set; }

		[DataMember]
		public virtual List<AIT2ArtikelLightPoco> Artikel { get; set; }
	}
}
