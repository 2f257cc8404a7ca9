/*
 * Extension method that copies only ID, Kuerzel and Name from a V3 storage-location POCO into a
 * new V2 POCO; a null source throws NullReferenceException on the first read.
 */
using VelviTix.Data;

namespace DalsaVia.Services.Mappers
{
    public static class LagerorteMapper
    {

        public static LagerorteLightPocoV2 ConvertToV2(this LagerorteLightPocoV3 lagerortPocoV3)
        {
            var lagerortPocoV2 = new LagerorteLightPocoV2();
            lagerortPocoV2.ID = lagerortPocoV3.ID;
            lagerortPocoV2.Kuerzel = lagerortPocoV3.Kuerzel;
            lagerortPocoV2.Name = lagerortPocoV3.Name;
            return lagerortPocoV2;
        }
    }
}
