/*
 * Extends the library's article contract with two nullable enum members and offers a static
 * conversion back to the base type. ToV1 builds a fresh base instance by copying the shared
 * members one by one. This lets a V2 object be handed to code that expects the older contract
 * without the extra members.
 */
using System.Runtime.Serialization;
using AIT2.Poco.Light;
using AIT2;
namespace VelviTix.Data
{
	[DataContract]
	public class AIT2ArtikelLightPocoV2 : AIT2ArtikelLightPoco
    {
        /// <summary>
        /// Nullable, so an unset value travels as null rather than as the enum's default member.
        /// </summary>
        [DataMember]
        public virtual AIT2ArzneiTypEnum? Arzneityp { get; set; }
        [DataMember]
        public virtual AIT2TaxKennzeichenEnum? TaxKennzeichen { get; set; }

        /// <summary>
        /// Arzneityp and TaxKennzeichen are dropped, and any base member not listed here is left at
        /// its default. A null dataV2 throws NullReferenceException on the first property read.
        /// </summary>
        public static AIT2ArtikelLightPoco ToV1( AIT2ArtikelLightPocoV2 dataV2 )
        {
            return new AIT2ArtikelLightPoco()
            {
                ArtikelTypNr = dataV2.ArtikelTypNr,
                PZN = dataV2.PZN,
                Artikel = dataV2.Artikel,
                Lagerstand = dataV2.Lagerstand,
                AEP = dataV2.AEP,
                VP = dataV2.VP,
                ArtikelInfoTeurer = dataV2.ArtikelInfoTeurer,
                ArtikelInfoGuenstiger = dataV2.ArtikelInfoGuenstiger,
                ArtikelInfoNotiz = dataV2.ArtikelInfoNotiz,
                Notizen = dataV2.Notizen,
                ArtikelInfoAutomat = dataV2.ArtikelInfoAutomat,
                Besorger = dataV2.Besorger,
                Verfallkontrolle = dataV2.Verfallkontrolle,
                AusserVerkehr = dataV2.AusserVerkehr,
                Lagerhinweis = dataV2.Lagerhinweis,
                Rezeptzeichen = dataV2.Rezeptzeichen,
                Kassenzeichen = dataV2.Kassenzeichen,
                Veterinaer = dataV2.Veterinaer,
                Strichcodes = dataV2.Strichcodes,
            };
        }
	}
}
