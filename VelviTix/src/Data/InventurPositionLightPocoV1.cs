/*
 * Data contract for one position of InventurLightPocoV1: a nullable ArtikelTypNr, an
 * AIT2StrichcodeLightPoco, the integer Menge and a list of AIT2ArtikelScanPoco scans. Because
 * ArtikelTypNr is nullable, a position can be sent without one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using AIT2.Poco.Light;
using AIT2.Poco.Tools;
namespace VelviTix.Data
{
	[DataContract]
	public class InventurPositionLightPocoV1
	{
		[DataMember]
		public virtual int? ArtikelTypNr { get; set; }

		[DataMember]
		public virtual AIT2StrichcodeLightPoco Strichcode { get; set; }

		[DataMember]
		public virtual int Menge { get; set; }

		[DataMember]
		public virtual List<AIT2ArtikelScanPoco> Scans { get; set; }
	}
}
