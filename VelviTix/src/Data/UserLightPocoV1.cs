/*
 * Data contract identifying a user by a keyed string Id plus a Name, passed to
 * ExecuteLagerkorrektur.
 */
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
namespace VelviTix.Data
{
	[DataContract]
	public class UserLightPocoV1
	{
		[DataMember]
		[Key]
		public string Id { get; set; }

		[DataMember]
		public string Name { get; set; }
	}
}
