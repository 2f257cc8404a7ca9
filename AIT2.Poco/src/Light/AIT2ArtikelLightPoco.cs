/*
 * Carries a reduced article view for transfer, with ArtikelTypNr marked as the key, plus three
 * computed flags. Only members marked DataMember belong to the data contract. IsBesorger,
 * IsKuehlKalt and IsSG are therefore not serialized; they are evaluated from the transferred
 * fields wherever the object is read.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2ArtikelLightPoco
    {
        [DataMember, Key]
        public virtual int? ArtikelTypNr { get; set; }
        [DataMember]
        public virtual int? PZN { get; set; }
        [DataMember]
        public virtual string Artikel { get; set; }
        [DataMember]
        public virtual int? Lagerstand { get; set; }
        [DataMember]
        public virtual decimal? AEP { get; set; }
        [DataMember]
        public virtual decimal? VP { get; set; }

        [DataMember]
        public virtual bool ArtikelInfoTeurer { get; set; }
        [DataMember]
        public virtual bool ArtikelInfoGuenstiger { get; set; }

        [DataMember]
        public virtual bool ArtikelInfoNotiz { get; set; }
        [DataMember]
        public virtual List<string> Notizen { get; set; }

        [DataMember]
        public virtual bool ArtikelInfoAutomat { get; set; }

        [DataMember]
        public virtual List<AIT2BesorgerEintragLightPoco> Besorger { get; set; }
        /// <summary>
        /// False both for a null list and for an empty one, so callers need no separate null check.
        /// </summary>
        public bool IsBesorger => Besorger != null && Besorger.Count > 0;

        [DataMember]
        public virtual bool Verfallkontrolle { get; set; }
        [DataMember]
        public virtual bool AusserVerkehr { get; set; }

        /// <summary>
        /// Kühl/ Kalt-Kennzeichen
        /// </summary>
        [DataMember]
        public virtual AIT2LagerhinweisEnum? Lagerhinweis { get; set; }
        /// <summary>
        /// Null and Ohne both yield false; Kuehl, Kalt, Tiefkuehlen or any other value yields true.
        /// </summary>
        public bool IsKuehlKalt => Lagerhinweis != null && Lagerhinweis != AIT2LagerhinweisEnum.Ohne;

        [DataMember]
        public virtual string Rezeptzeichen { get; set; }
        /// <summary>
        /// The comparison is exact and case-sensitive: "sg", " SG" or null all give false.
        /// </summary>
        public bool IsSG => Rezeptzeichen == "SG";

        [DataMember]
        public virtual string Kassenzeichen { get; set; }

        /// <summary>
        /// Veterinärdiätetika
        /// </summary>
        [DataMember]
        public virtual bool Veterinaer { get; set; }

        [DataMember]
        public virtual List<AIT2StrichcodeLightPoco> Strichcodes { get; set; }

    }
}
