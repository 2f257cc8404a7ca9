/*
 * One entry of AIT2WareneingangPositionLightPoco.Scans: a barcode and/or a Data Matrix result,
 * plus the count scanned.
 */
using System.Runtime.Serialization;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2ArtikelScanPoco
    {
        [DataMember]
        public AIT2StrichcodeLightPoco Strichcode { get; set; }
        [DataMember]
        public AIT2DataMatrixCodeLightPoco DataMatrixCode { get; set; }
        [DataMember]
        public int Anzahl { get; set; }
    }
}
