/*
 * Converts Besorger entries between BesorgerEntity and AIT2BesorgerEintragLightPoco, copying
 * identifiers, quantity and names one to one.
 */
using AIT2.Poco.Light;
using DalsaVia.Helper;
using DalsaVia.Persistence.Entities;
using System;

namespace DalsaVia.Persistence.Mapper
{
    public static class BesorgerMapper
    {
        public static AIT2BesorgerEintragLightPoco ToPoco(this BesorgerEntity e)
        {
            // Datum?.DateTime keeps the clock time but drops the offset, so 10:00 at +02:00 comes
            // out as 10:00 with no offset. A null date stays null.
            var besorgerpoco = new AIT2BesorgerEintragLightPoco
            {
                Datum = e.Datum?.DateTime,
                GpNr = e.GpNr,
                KopfNr = e.KopfNr,
                Menge = e.Menge,
                Nachname = e.Nachname,
                PosNr = e.PosNr,
                Vorname = e.Vorname
            };

            return besorgerpoco;
        }

        public static BesorgerEntity ToEntity(this AIT2BesorgerEintragLightPoco p)
        {
            // In this direction the date is rebuilt with the ToDateTimeOffset helper, and null
            // still maps to null.
            var besorgerEntity = new BesorgerEntity
            {
                Datum = p.Datum?.ToDateTimeOffset(),
                GpNr = p.GpNr,
                KopfNr = p.KopfNr,
                Menge = p.Menge,
                Nachname = p.Nachname,
                PosNr = p.PosNr,
                Vorname = p.Vorname
            };

            return besorgerEntity;
        }
    }
}
