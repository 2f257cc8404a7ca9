/*
 * Realm-persisted order header that owns its BestellPositionEntity lines through a to-many list
 * and flags whether a Wareneingang has been submitted.
 */
using AIT2;
using AIT2.Poco;
using DalsaVia.Interface.Services;
using Realms;
using System;
using System.Collections.Generic;

namespace DalsaVia.Persistence
{
    public class BestellungEntity : RealmObject
    {
        [Preserve]
        public virtual string VorgangsNummer { get; set; }
        [Preserve]
        public virtual DateTimeOffset? Datum { get; set; }
        [Preserve]
        public virtual string Lieferant { get; set; }
        [Preserve]
        public virtual int LieferantGpNr { get; set; }
        /// <summary>
        /// Stored form of LieferantTyp, holding the enum member's name. Only this string is
        /// persisted, because LieferantTyp is marked Ignored.
        /// </summary>
        [Preserve]
        private string LieferantTypRaw { get; set; }
        [Ignored]
        public virtual AIT2LieferantTypEnum LieferantTyp
        {
            // A null or unrecognised string makes TryParse fail, so a record whose type was never
            // set reads as Unbekannt instead of throwing.
            get => Enum.TryParse(LieferantTypRaw, out AIT2LieferantTypEnum lieferantTyp)
                ? lieferantTyp
                : AIT2LieferantTypEnum.Unbekannt;
            set => LieferantTypRaw = value.ToString();
        }
        [Preserve]
        public virtual string Notiz { get; set; }
        [Preserve]
        public virtual IList<BestellPositionEntity> Positionen { get; } = new List<BestellPositionEntity>();
        [Preserve]
        public virtual bool WareneingangSubmitted { get; set; } = false;
    }
}
