/*
 * Data contract pairing an integer ArtikelNr with an integer Amount; UmlagerungPocoV1 holds a
 * sequence of these.
 */
using System.Runtime.Serialization;
namespace VelviTix.Data
{
	[DataContract]
	public class AIT2ArtikelLightUmlagerungInfoPocoV1
	{
		[DataMember]
		public int ArtikelNr { get; set; }
		[DataMember]
		public int Amount { get; set; }
	}
}
