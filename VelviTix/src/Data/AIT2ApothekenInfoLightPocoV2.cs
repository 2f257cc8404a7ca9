/*
 * Extends the V1 contract with two System.Version members, DatabaseVersion and ERPSystemVersion.
 * Because the base class is also a DataContract, the inherited members are serialized too.
 */
using System;
using System.Runtime.Serialization;

namespace VelviTix.Data
{
    [DataContract]
    public class AIT2ApothekenInfoLightPocoV2 : AIT2ApothekenInfoLightPocoV1
    {
        [DataMember]
        public Version DatabaseVersion { get; set; }
        [DataMember]
        public Version ERPSystemVersion { get; set; }
    }
}
