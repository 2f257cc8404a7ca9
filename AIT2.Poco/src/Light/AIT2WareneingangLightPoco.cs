/*
 * Groups, under one Guid, a list of orders and a list of Wareneingang lines.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2WareneingangLightPoco
    {
        [DataMember]
        public Guid Guid { get; set; }
        [DataMember]
        public List<AIT2BestellungLightPoco> Bestellungen { get; set; }
        [DataMember]
        public List<AIT2WareneingangPositionLightPoco> Positionen { get; set; }
    }
}
