/*
 * Holds values taken from a Data Matrix code as strings plus a nullable expiry date.
 * HasVerfalldatumTag is set independently and is not derived from Verfalldatum.
 */
using System;
using System.Runtime.Serialization;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2DataMatrixCodeLightPoco
    {
        [DataMember]
        public string PPN { get; set; }
        [DataMember]
        public string GTIN { get; set; }
        [DataMember]
        public string Seriennummer { get; set; }
        [DataMember]
        public string Chargenbezeichnung { get; set; }
        [DataMember]
        public DateTime? Verfalldatum { get; set; }
        [DataMember]
        public bool HasVerfalldatumTag { get; set; }

    }
}
