using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AIT2;
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services.Exceptions;


namespace DalsaVia.Services.Mock
{
    public class WareneingangServiceMock : IWareneingangService
    {

        public string RealmName { get; } = RealmHelper.WARENEINGANG;

        private readonly IStatusService _statusService;

        public WareneingangServiceMock(IStatusService statusService)
        {
            _statusService = statusService;
        }

        public WareneingangEntity CurrentSession { get; private set; }

        public void CancelSession()
        {
            CurrentSession = null;
        }

        public void CreateSession(List<AIT2BestellungLightPocoV2> bestellungen, List<AIT2ArtikelLightPocoV3> artikel)
        {
            // A second session is refused until CancelSession or SubmitSession clears the current
            // one.
            if (CurrentSession != null)
            {
                throw new InvalidOperationException("Es ist bereits eine offene Sitzung vorhanden!");
            }
            var session = new WareneingangEntity();
            foreach (var bestellung in bestellungen)
            {
                // Orders are added in input order, each converted through ToEntity.
                session.Bestellungen.Add(bestellung.ToEntity());
            }
            // An article is kept when its ArtikelTypNr occurs in any position of any order. For
            // example, with articles 1 and 2 and one order holding only 2, just article 2 is
            // added. Duplicates in the input are added twice, no orders means no articles, and the
            // nested scan costs articles × positions.
            foreach (var artikelPoco in artikel.Where(a => bestellungen.Any(b => b.Positionen.Any(p => p.ArtikelTypNr == a.ArtikelTypNr))))
            {
                session.Artikel.Add(artikelPoco.ToEntity());
            }
            // Assigned only after both loops, so an exception during conversion leaves no
            // half-built session visible.
            CurrentSession = session;
        }

        public Task<Tuple<List<AIT2BestellungLightPocoV2>, List<AIT2ArtikelLightPocoV3>>> FindBestellungen()
        {
            // Throws on every call, so callers always take their remote-error handling path.
            throw new RemoteException();
        }

        public void Reset()
        {
        }

        public Task SubmitSession()
        {
            CurrentSession = null;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Sample article with ArtikelTypNr 1, one EAN-13 code, AusserVerkehr and Veterinaer set,
        /// and a Lagerstand of 4. Other mocks do not use it.
        /// </summary>
        public static readonly AIT2ArtikelLightPocoV3 PARACODIN_TROPFEN = new AIT2ArtikelLightPocoV3
        {
            ArtikelTypNr = 1,
            Artikel = "PARACODIN TR 30 G",
            Strichcodes = new List<AIT2StrichcodeLightPoco>
            {
                new AIT2StrichcodeLightPoco
                {
                    Code = "9088880154144",
                    Typ = AIT2StrichcodeEnum.EAN13
                }
            },
            AEP = 6.5m,
            VP = 7.0m,
            AusserVerkehr = true,
            Veterinaer = true,
            Lagerstand = 4
        };

        /// <summary>
        /// Sample article with ArtikelTypNr 2, Verfallkontrolle on, a Lagerstand of 1 and a single
        /// Besorger entry for one unit. The permanent-inventory mock uses it for two positions.
        /// </summary>
        public static readonly AIT2ArtikelLightPocoV3 AGOPTON_KAPSELN = new AIT2ArtikelLightPocoV3
        {
            ArtikelTypNr = 2,
            Artikel = "AGOPTON KPS 15MG 28 ST",
            Strichcodes = new List<AIT2StrichcodeLightPoco>
            {
                new AIT2StrichcodeLightPoco
                {
                    Code = "9088881285915",
                    Typ = AIT2StrichcodeEnum.EAN13
                }
            },
            AEP = 13.99m,
            VP = 15.0m,
            Verfallkontrolle = true,
            Lagerstand = 1,
            Besorger = new List<AIT2BesorgerEintragLightPoco>
                {
                    new AIT2BesorgerEintragLightPoco
                    {
                        Datum = new DateTime(2019, 1, 6),
                        Menge = 1,
                        Nachname = "Musterfrau",
                        Vorname = "Maxi"
                    }
                }
        };

        /// <summary>
        /// Sample article with ArtikelTypNr 3 that carries a Rezeptzeichen, the Kuehl Lagerhinweis
        /// and ArtikelInfoNotiz. AEP equals VP, and no Lagerstand is set.
        /// </summary>
        public static readonly AIT2ArtikelLightPocoV3 NUROFEN_RAPID = new AIT2ArtikelLightPocoV3
        {
            ArtikelTypNr = 3,
            Artikel = "NUROFEN RAPID FTBL 400MG 12 ST",
            Strichcodes = new List<AIT2StrichcodeLightPoco>
            {
                new AIT2StrichcodeLightPoco
                {
                    Code = "9088883528621",
                    Typ = AIT2StrichcodeEnum.EAN13
                }
            },
            AEP = 5.05m,
            VP = 5.05m,
            Rezeptzeichen = "SG",
            Lagerhinweis = AIT2LagerhinweisEnum.Kuehl,
            ArtikelInfoNotiz = true
        };

        /// <summary>
        /// Sample article with ArtikelTypNr 4 that has two barcodes of different types, so it
        /// exercises an article reachable by more than one code. AEP equals VP.
        /// </summary>
        public static readonly AIT2ArtikelLightPocoV3 MED_VERIFICO = new AIT2ArtikelLightPocoV3
        {
            ArtikelTypNr = 4,
            Artikel = "MED VERIFICO",
            Strichcodes = new List<AIT2StrichcodeLightPoco>
            {
                new AIT2StrichcodeLightPoco
                {
                    // This code has 14 characters with a leading zero and is typed
                    // UpcEanExtension5Digit, while the second code is a plain EAN-13.
                    Code = "09088884474705",
                    Typ = AIT2StrichcodeEnum.UpcEanExtension5Digit
                },
                new AIT2StrichcodeLightPoco
                {
                    Code = "9088881283379",
                    Typ = AIT2StrichcodeEnum.EAN13
                }
            },
            AEP = 2.19m,
            VP = 2.19m,
            ArtikelInfoAutomat = true
        };
    }
}
