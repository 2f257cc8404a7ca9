/*
 * Maps single order positions between BestellPositionEntity and AIT2BestellPositionLightPoco.
 */
using AIT2.Poco.Light;
using DalsaVia.Models.ServiceModels;

namespace DalsaVia.Persistence.Mapper
{
    public static class BestellPositionMapper
    {
        /// <summary>
        /// Only the article number, quantity and position number are set here; Notiz is not.
        /// </summary>
        public static AIT2BestellPositionLightPoco ToPoco(this BestellPositionEntity e)
        {
            return new AIT2BestellPositionLightPoco()
            {
                ArtikelTypNr = e.ArtikelTypNr,
                Menge = e.Menge,
                VorgangsPositionNummer = e.VorgangsPositionNummer
            };
        }

        public static BestellPositionEntity ToEntity(this AIT2BestellPositionLightPoco p)
        {
            // Unlike ToPoco, this direction also copies Notiz, so the note reaches the entity.
            return new BestellPositionEntity()
            {
                Menge = p.Menge,
                ArtikelTypNr = p.ArtikelTypNr,
                Notiz = p.Notiz,
                VorgangsPositionNummer = p.VorgangsPositionNummer
            };
        }
    }
}
