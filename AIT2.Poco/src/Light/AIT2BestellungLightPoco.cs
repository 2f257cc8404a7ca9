/*
 * Holds an order header with its lines. Equality for this type rests on VorgangsNummer alone,
 * through EqualsKey, the matching GetHashCode override and the nested comparer, for use in hashed
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2BestellungLightPoco
    {
        [DataMember, Key]
        public virtual string VorgangsNummer { get; set; }
        [DataMember]
        public virtual DateTime? Datum { get; set; }
        [DataMember]
        public virtual int LieferantGpNr { get; set; }
        [DataMember]
        public virtual string Lieferant { get; set; }
        [DataMember]
        public virtual string Notiz { get; set; }
        [DataMember]
        public virtual List<AIT2BestellPositionLightPoco> Positionen { get; set; }

        public static KeyEqualityComparer KeyEqComparer = new KeyEqualityComparer();

        /// <summary>
        /// The same reference counts as equal; otherwise the runtime types must match exactly, so a
        /// V2 instance never equals a V1 instance with the same number.
        /// </summary>
        public bool EqualsKey(object obj)
        {
            if (this == obj) return true;
            if (obj == null || GetType() != obj.GetType()) return false;
            AIT2BestellungLightPoco other = obj as AIT2BestellungLightPoco;
            return other.VorgangsNummer == VorgangsNummer;
        }
        /// <summary>
        /// Requires a non-null VorgangsNummer; a null number throws NullReferenceException.
        /// </summary>
        public override int GetHashCode()
        {
            return VorgangsNummer.GetHashCode();
        }

        /// <summary>
        /// obj1 must be non-null, because Equals calls EqualsKey on it.
        /// </summary>
        public class KeyEqualityComparer : IEqualityComparer<AIT2BestellungLightPoco>
        {
            public bool Equals(AIT2BestellungLightPoco obj1, AIT2BestellungLightPoco obj2)
            {
                return obj1.EqualsKey(obj2);
            }
            public int GetHashCode(AIT2BestellungLightPoco obj)
            {
                return obj.GetHashCode();
            }
        }
    }
}
