/*
 * Converts data-matrix codes between two shapes. The entity keeps the product number in one
 * StrichcodeEntity together with its type, while the poco has separate GTIN and PPN fields.
 */
using AIT2;
using AIT2.Poco.DataMatrix;
using AIT2.Poco.Light;
using DalsaVia.Helper;
using DalsaVia.Persistence.Entities;
using System;

namespace DalsaVia.Persistence.Mapper
{
    public static class DataMatrixCodeMapper
    {
        public static AIT2DataMatrixCodeLightPoco ToPoco(this DataMatrixCodeEntity e)
        {
            // e.Code must be set. Its type decides which poco field gets the code, and any type
            // other than GTIN or PPN leaves both fields null.
            var poco = new AIT2DataMatrixCodeLightPoco()
            {
                GTIN = e.Code.Typ == (int)AIT2StrichcodeEnum.GTIN ? e.Code.Code : null,
                PPN = e.Code.Typ == (int)AIT2StrichcodeEnum.PPN ? e.Code.Code : null,
                Chargenbezeichnung = e.Chargennummer,
                Verfalldatum = e.Verfalldatum?.DateTime,
                HasVerfalldatumTag = e.HasVerfalldatumTag,
                Seriennummer = e.Seriennummer
            };

            return poco;
        }

        public static DataMatrixCodeEntity ToEntity(this AIT2DataMatrixCodeLightPoco p)
        {
            // GTIN wins when both are present, so a poco with a GTIN and a PPN keeps only the
            // GTIN. If neither is present, Code is null and Typ is PPN.
            var entity = new DataMatrixCodeEntity
            {
                Code = new StrichcodeEntity()
                {
                    Code = p.GTIN ?? p.PPN,
                    Typ = p.GTIN != null ? (int)AIT2StrichcodeEnum.GTIN : (int)AIT2StrichcodeEnum.PPN
                },
                Chargennummer = p.Chargenbezeichnung,
                Verfalldatum = p.Verfalldatum?.ToDateTimeOffset(),
                HasVerfalldatumTag = p.HasVerfalldatumTag,
                Seriennummer = p.Seriennummer
            };

            return entity;
        }
    }
}
