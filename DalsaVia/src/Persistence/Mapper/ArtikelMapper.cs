/*
 * Converts article data in both directions between the persisted ArtikelEntity and the
 * AIT2ArtikelLightPocoV3 transfer object. Prices are integers scaled by 100 in the entity and
 * decimals in the poco. Enum-typed poco fields are stored as their integer values, and an integer
 * with no matching enum member passes through unchecked. Nested Besorger and Strichcode items go
 * through their own mappers, while notes are copied as plain strings.
 */
using AIT2;
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Persistence.Entities;
using DalsaVia.Persistence.Entities.Sichtkontrolle;
using System.Collections.Generic;

namespace DalsaVia.Persistence.Mapper
{
    public static class ArtikelMapper
    {
        /// <summary>
        /// Prices are stored scaled by 100; this divides them back down, so a stored 1299 becomes
        /// 12.99.
        /// </summary>
        public static AIT2ArtikelLightPocoV3 ToPoco(this ArtikelEntity e)
        {
            // Because this divisor is decimal, the division below is a decimal division and the
            // cents are kept.
            decimal vpMultiplicator = 100;

            // The three list properties start empty here, so the poco's lists are never null even
            // when the entity's lists are. The loops below only fill them.
            var artikelpoco = new AIT2ArtikelLightPocoV3()
            {
                AEP = e.AEP / vpMultiplicator,

                Artikel = e.Artikel,
                ArtikelInfoAutomat = e.ArtikelInfoAutomat,
                ArtikelInfoGuenstiger = e.ArtikelInfoGuenstiger,
                ArtikelInfoNotiz = e.ArtikelInfoNotiz,
                ArtikelInfoTeurer = e.ArtikelInfoTeurer,
                ArtikelTypNr = e.ArtikelTypNr,
                AusserVerkehr = e.AusserVerkehr,
                Kassenzeichen = e.Kassenzeichen,
                Lagerhinweis = (AIT2LagerhinweisEnum?)e.Lagerhinweis,
                Lagerstand = e.Lagerstand,
                PZN = e.PZN,
                Rezeptzeichen = e.Rezeptzeichen,
                Verfallkontrolle = e.Verfallkontrolle,

                Veterinaer = e.Veterinaer,
                VP = e.VP / vpMultiplicator,
                Besorger = new List<AIT2BesorgerEintragLightPoco>(),
                Notizen = new List<string>(),
                Strichcodes = new List<AIT2StrichcodeLightPoco>(),

                Arzneityp = (AIT2ArzneiTypEnum?)e.Arzneityp,
                TaxKennzeichen = (AIT2TaxKennzeichenEnum?)e.TaxKennzeichen,

                IsLagerArtikel = e.IsLagerartikel
            };

            // A null list in the entity adds nothing and leaves the poco list empty.
            if (e.Besorger != null)
            {
                foreach (var besorger in e.Besorger)
                {
                    artikelpoco.Besorger.Add(besorger.ToPoco());
                }
            }

            // Notes are plain strings, so they are copied as they are, in the same order.
            if (e.Notizen != null)
            {
                foreach (var notiz in e.Notizen)
                {
                    artikelpoco.Notizen.Add(notiz);
                }
            }

            if (e.Strichcodes != null)
            {
                foreach (var strichcode in e.Strichcodes)
                {
                    artikelpoco.Strichcodes.Add(strichcode.ToPoco());
                }
            }

            return artikelpoco;
        }

        /// <summary>
        /// Reverses ToPoco: decimal prices are multiplied by 100 and cast to integers, so 12.99 is
        /// stored as 1299.
        /// </summary>
        public static ArtikelEntity ToEntity(this AIT2ArtikelLightPocoV3 p)
        {
            // This factor is an int, but multiplying a decimal price by it still gives a decimal
            // before the cast.
            var vpMultiplicator = 100;

            // The (int?) cast drops anything beyond cents toward zero, so 12.999 becomes 1299. A
            // scaled price outside the int range throws OverflowException. A null Lagerstand is
            // stored as 0.
            var artikelEntity = new ArtikelEntity
            {
                AEP = (int?)(p.AEP * vpMultiplicator),

                Artikel = p.Artikel,
                ArtikelInfoAutomat = p.ArtikelInfoAutomat,
                ArtikelInfoGuenstiger = p.ArtikelInfoGuenstiger,
                ArtikelInfoNotiz = p.ArtikelInfoNotiz,
                ArtikelInfoTeurer = p.ArtikelInfoTeurer,
                ArtikelTypNr = p.ArtikelTypNr,
                AusserVerkehr = p.AusserVerkehr,
                Kassenzeichen = p.Kassenzeichen,
                Lagerhinweis = (int?)p.Lagerhinweis,
                Lagerstand = p.Lagerstand ?? 0,
                PZN = p.PZN,
                Rezeptzeichen = p.Rezeptzeichen,
                Verfallkontrolle = p.Verfallkontrolle,

                Veterinaer = p.Veterinaer,
                VP = (int?)(p.VP * vpMultiplicator),

                Arzneityp = (int?)p.Arzneityp,
                TaxKennzeichen = (int?)p.TaxKennzeichen,

                IsLagerartikel = p.IsLagerArtikel
            };

            // Items are appended to the collections the new entity already holds. A null list in
            // the poco adds nothing.
            if (p.Besorger != null)
            {
                foreach (var besorger in p.Besorger)
                {
                    artikelEntity.Besorger.Add(besorger.ToEntity());
                }
            }

            if (p.Notizen != null)
            {
                foreach (var notiz in p.Notizen)
                {
                    artikelEntity.Notizen.Add(notiz);
                }
            }

            if (p.Strichcodes != null)
            {
                foreach (var strichcode in p.Strichcodes)
                {
                    artikelEntity.Strichcodes.Add(strichcode.ToEntity());
                }
            }

            return artikelEntity;
        }
    }
}
