/*
 * Adds a boolean IsLagerArtikel to the V2 article contract, and ToV2 down-converts a V3 instance
 * by copying the listed base and V2 members into a new V2 object. Calling ToV2 and then
 * AIT2ArtikelLightPocoV2.ToV1 reduces a V3 article to the base shape. This matches the versioned
 * BestaetigteBestellungen and PermInventuren containers, which each hold a different article
 * version.
 */
using System.Runtime.Serialization;

namespace VelviTix.Data
{
    [DataContract]
    public class AIT2ArtikelLightPocoV3 : AIT2ArtikelLightPocoV2
    {
        [DataMember]
        public bool IsLagerArtikel { get; set; }
        /// <summary>
        /// IsLagerArtikel is lost in the result, and any member not listed keeps its default. A
        /// null dataV3 throws NullReferenceException.
        /// </summary>
        public static AIT2ArtikelLightPocoV2 ToV2( AIT2ArtikelLightPocoV3 dataV3 )
        {
            return new AIT2ArtikelLightPocoV2
            {
                ArtikelTypNr = dataV3.ArtikelTypNr,
                PZN = dataV3.PZN,
                Artikel = dataV3.Artikel,
                Lagerstand = dataV3.Lagerstand,
                AEP = dataV3.AEP,
                VP = dataV3.VP,
                ArtikelInfoTeurer = dataV3.ArtikelInfoTeurer,
                ArtikelInfoGuenstiger = dataV3.ArtikelInfoGuenstiger,
                ArtikelInfoNotiz = dataV3.ArtikelInfoNotiz,
                Notizen = dataV3.Notizen,
                ArtikelInfoAutomat = dataV3.ArtikelInfoAutomat,
                Besorger = dataV3.Besorger,
                Verfallkontrolle = dataV3.Verfallkontrolle,
                AusserVerkehr = dataV3.AusserVerkehr,
                Lagerhinweis = dataV3.Lagerhinweis,
                Rezeptzeichen = dataV3.Rezeptzeichen,
                Kassenzeichen = dataV3.Kassenzeichen,
                Veterinaer = dataV3.Veterinaer,
                Strichcodes = dataV3.Strichcodes,
                Arzneityp = dataV3.Arzneityp,
                TaxKennzeichen = dataV3.TaxKennzeichen
            };
        }
    }
}
