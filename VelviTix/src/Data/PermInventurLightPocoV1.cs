/*
 * Data contract for one PermInventur list: a Guid, an End DateTime, its Erfassungsliste entries
 * and its own Lagerorte list. It is the argument of the v4 SubmitPermInventurliste and an element
 * of PermInventurenLightPocoV1.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
namespace VelviTix.Data
{
    [DataContract]
	public class PermInventurLightPocoV1
	{
        [DataMember]
        public Guid Guid { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        [DataMember]
        public List<PermInventurErfassungslisteLightPocoV1> Erfassungsliste { get; set; }

        [DataMember]
        public List<LagerorteLightPocoV1> Lagerorte { get; set; }
	}
}
