/*
 * Converts codes between entity and light poco in both directions. The entity holds the type as an
 * int and the poco as AIT2StrichcodeEnum, so each direction casts, and a round trip keeps both
 * values.
 */
using AIT2;
using AIT2.Poco.Light;
using DalsaVia.Persistence.Mapper;

namespace DalsaVia.Persistence.Mapper
{
    public static class StrichcodeMapper
    {
        public static AIT2StrichcodeLightPoco ToPoco(this StrichcodeEntity e)
        {
            return new AIT2StrichcodeLightPoco
            {
                Code = e.Code,
                Typ = (AIT2StrichcodeEnum)e.Typ
            };
        }

        public static StrichcodeEntity ToEntity(this AIT2StrichcodeLightPoco p)
        {
            return new StrichcodeEntity
            {
                Code = p.Code,
                Typ = (int)p.Typ
            };
        }
    }
}
