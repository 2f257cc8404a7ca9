/*
 * Extends the order header with a supplier type and a submission flag, and can convert back to the
 * base type.
 */
using System.Runtime.Serialization;

namespace AIT2.Poco.Light
{
    [DataContract]
    public class AIT2BestellungLightPocoV2 : AIT2BestellungLightPoco
    {
        [DataMember]
        public virtual AIT2LieferantTypEnum LieferantTyp { get; set; }
        [DataMember]
        public virtual bool WareneingangSubmitted { get; set; }
        /// <summary>
        /// Builds a plain base instance and drops the two V2 fields. Positionen is shared by
        /// reference, so changing a line affects both objects.
        /// </summary>
        public static AIT2BestellungLightPoco ToV1(AIT2BestellungLightPocoV2 dataV2)
        {
            return new AIT2BestellungLightPoco
            {
                VorgangsNummer = dataV2.VorgangsNummer,
                Datum = dataV2.Datum,
                LieferantGpNr = dataV2.LieferantGpNr,
                Lieferant = dataV2.Lieferant,
                Notiz = dataV2.Notiz,
                Positionen = dataV2.Positionen
            };
        }

    }
}
