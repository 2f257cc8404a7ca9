/*
 * Plain class pairing an ArtikelNr with an integer Capacity; it carries no DataContract or
 * DataMember attributes.
 */
namespace VelviTix.Data
{
	public class ArtikelVerkaufsLagerLightKapazitaetPoco
	{
		public int ArtikelNr { get; set; }
		public int Capacity { get; set; }
	}
}
