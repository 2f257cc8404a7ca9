/*
 * Adds a keyed string Id next to the Guid and uses V2 Erfassungsliste entries, which add Erfasst
 * and MengeAlt. It has no Lagerorte list; PermInventurenLightPocoV2 and later containers carry one
 * shared list instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace VelviTix.Data
{
    [DataContract]
    public class PermInventurLightPocoV2
    {
        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        [Key]
        public string Id { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public List<PermInventurErfassungslisteLightPocoV2> Erfassungsliste { get; set; }
    }
}
