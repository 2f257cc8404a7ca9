/*
 * Data contract with a keyed integer Id and a Name, passed as the grund argument of
 * ExecuteLagerkorrektur.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
namespace VelviTix.Data
{
	[DataContract]
	public class LagerkorrekturGrundLightPocoV1
	{
		[DataMember]
		[Key]
		public int Id { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
