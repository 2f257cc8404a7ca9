/*
 * Data contract for a submitted Inventur: a Guid identifier, a list of InventurPositionLightPocoV1
 * entries, and Start and End DateTime values. It is the argument of SubmitStichtagsinventurliste.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace VelviTix.Data
{
	[DataContract]
	public class InventurLightPocoV1
	{
		[DataMember]
		public Guid Guid { get; set; }

		[DataMember]
		public virtual List<InventurPositionLightPocoV1> Inventurliste { get; set; }

		[DataMember]
		public virtual DateTime Start { get; set; }

		[DataMember]
		public virtual DateTime End { get; set; }
	}
}
