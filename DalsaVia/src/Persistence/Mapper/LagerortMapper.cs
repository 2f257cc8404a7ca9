/*
 * Maps storage locations from two poco versions into LagerortEntity, and from the entity back only
 * to the V3 poco.
 */
using AIT2.Poco.Light;
using AIT2.Poco.Permanente_Inventur;
using VelviTix.Data;
using DalsaVia.Persistence.Entities;

namespace DalsaVia.Persistence.Mapper
{
    public static class LagerortMapper
    {
        /// <summary>
        /// This overload does not set IsVorratsLager, so the entity keeps that property's default
        /// value.
        /// </summary>
        public static LagerortEntity ToEntity(this LagerorteLightPocoV2 p)
        {
            return new LagerortEntity()
            {
                ID = p.ID,
                Kuerzel = p.Kuerzel,
                Name = p.Name
            };
        }

        public static LagerortEntity ToEntity(this LagerorteLightPocoV3 p)
        {
            return new LagerortEntity()
            {
                ID = p.ID,
                Kuerzel = p.Kuerzel,
                Name = p.Name,
                IsVorratsLager = p.IsVorrat
            };
        }

        /// <summary>
        /// Only V3 is produced here. PermanenteInventurPositionMapper converts the result to V2
        /// where it needs that type.
        /// </summary>
        public static LagerorteLightPocoV3 ToPoco(this LagerortEntity e)
        {
            return new LagerorteLightPocoV3()
            {
                ID = e.ID,
                Kuerzel = e.Kuerzel,
                Name = e.Name,
                IsVorrat = e.IsVorratsLager
            };
        }
    }
}
