// Stands in for the pharmacy's data server: the operations the app calls, answered from and
// applied to the in-memory PharmacyState (the host calls them under the state's lock).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AIT2;
using AIT2.Poco.Light;
using AIT2.Poco.Tools;
using VelviTix.Data;
using VelviTix.Exceptions;

namespace AIT2DataService
{
    public class PharmacyService :
        VelviTix.Service.v9.IAIT2ApothekenInfoLightServiceQuery,
        VelviTix.Service.v9.IAIT2ArtikelLightServiceCommand,
        VelviTix.Service.v9.IAIT2ArtikelLightServiceQuery,
        VelviTix.Service.v9.IAIT2InventurLightServiceCommand,
        VelviTix.Service.v9.IAIT2InventurLightServiceQuery,
        VelviTix.Service.v9.IAIT2LagerortLightServiceCommand,
        VelviTix.Service.v9.IAIT2LagerortLightServiceQuery,
        VelviTix.Service.v9.IAIT2UserLightServiceQuery,
        VelviTix.Service.v9.IAIT2WareneingangsLightServiceCommand,
        VelviTix.Service.v9.IAIT2WareneingangsLightServiceQuery,
        VelviTix.StatusService.v1.IAIT2StatusLightService
    {
        private readonly PharmacyState _state;

        public PharmacyService(PharmacyState state)
        {
            _state = state;
        }

        #region Status

        public AIT2DataServiceModeEnum GetMode() => _state.Mode;

        public AIT2DataServiceStatusEnum GetStatus() => _state.Status;

        /// <summary>
        /// The versions served here: status v1, contracts v9.
        /// </summary>
        public ReadOnlyCollection<int> GetSupportedStatusLightVersions() => new List<int> { 1 }.AsReadOnly();

        public ReadOnlyCollection<int> GetSupportedContractLightVersions() => new List<int> { 9 }.AsReadOnly();

        #endregion

        #region Queries

        public AIT2ApothekenInfoLightPocoV2 GetGeneralInfo()
        {
            AIT2ApothekenInfoLightPocoV2 a = _state.Apotheke;
            return new AIT2ApothekenInfoLightPocoV2
            {
                Betriebsnummer = a.Betriebsnummer,
                ApothekenName = a.ApothekenName,
                DatabaseVersion = a.DatabaseVersion,
                ERPSystemVersion = a.ERPSystemVersion
            };
        }

        public List<UserLightPocoV1> GetUsers()
        {
            RequireAIT2();
            return _state.Benutzer.Select(u => new UserLightPocoV1 { Id = u.Id, Name = u.Name }).ToList();
        }

        public IEnumerable<LagerorteLightPocoV3> GetLagerorteLightPocos()
        {
            return _state.Lagerorte.Select(ToPoco).ToList();
        }

        public List<AIT2ArtikelLightPocoV3> GetSortiment()
        {
            return _state.Artikel.Select(ToPoco).ToList();
        }

        public int? GetLagerstand(int artikelTypNr)
        {
            return Artikel(artikelTypNr).Gesamt;
        }

        /// <summary>
        /// Resolves the code as the app's BarcodeTools do; an article's PZN counts as its Code39 code.
        /// </summary>
        public List<AIT2ArtikelLightPocoV3> FindByStrichcode(AIT2StrichcodeLightPoco strichcode)
        {
            return FindArtikel(strichcode).Select(ToPoco).ToList();
        }

        public AIT2LagerstaendeLightPocoV2 GetDetailedLagerstand(int artikelTypNr)
        {
            return ToLagerstaende(Artikel(artikelTypNr));
        }

        public List<AIT2LagerstaendeLightPocoV2> GetSortimentWithDetailedLagerstand()
        {
            return _state.Artikel.Select(ToLagerstaende).ToList();
        }

        public List<LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende()
        {
            RequireAIT2();
            return _state.LagerkorrekturGruende.Select(g => new LagerkorrekturGrundLightPocoV1 { Id = g.Id, Name = g.Name }).ToList();
        }

        /// <summary>
        /// Each open list with the stock its positions hold now (MengeAlt), its articles and all locations.
        /// </summary>
        public PermInventurenLightPocoV4 GetPermanenteInventuren()
        {
            return new PermInventurenLightPocoV4
            {
                Inventuren = _state.PermanenteInventuren.Select(i => new PermInventurLightPocoV2
                {
                    Guid = i.Guid,
                    Id = i.Id,
                    End = i.Ende,
                    Erfassungsliste = i.Positionen.Select((p, index) => new PermInventurErfassungslisteLightPocoV2
                    {
                        SortierIndex = index,
                        ArtikelTypNr = ArtikelByPzn(p.PZN).ArtikelTypNr,
                        Lagerort = ToPocoV2(Lagerort(p.Lagerort)),
                        MengeAlt = ArtikelByPzn(p.PZN).Lager.Where(l => l.Lagerort == p.Lagerort).Sum(l => l.Menge),
                    }).ToList()
                }).ToList(),
                Artikel = _state.PermanenteInventuren.SelectMany(i => i.Positionen).Select(p => p.PZN).Distinct()
                    .Select(pzn => ToPoco(ArtikelByPzn(pzn))).ToList(),
                Lagerorte = _state.Lagerorte.Select(ToPocoV2).ToList()
            };
        }

        /// <summary>
        /// What the Stichtagsinventur submissions of the stock-take that started at utcInventurStart
        /// (or later) booked for the article.
        /// </summary>
        public int GetInvGebuchtFor(int artikelTypNr, DateTime utcInventurStart)
        {
            Artikel(artikelTypNr);
            DateTime start = ToUtc(utcInventurStart);
            return _state.Stichtagszaehlungen.Where(z => z.ArtikelTypNr == artikelTypNr && z.InventurStartUtc >= start).Sum(z => z.Menge);
        }

        /// <summary>
        /// All confirmed orders; one already received stays listed with WareneingangSubmitted set.
        /// </summary>
        public BestaetigteBestellungenV4 GetBestaetigteBestellungen()
        {
            return new BestaetigteBestellungenV4
            {
                Bestellungen = _state.Bestellungen.Select(b =>
                {
                    LieferantData lieferant = _state.Lieferanten.Single(l => l.GpNr == b.Lieferant);
                    return new AIT2BestellungLightPocoV2
                    {
                        VorgangsNummer = b.VorgangsNummer,
                        Datum = b.Datum,
                        LieferantGpNr = lieferant.GpNr,
                        Lieferant = lieferant.Name,
                        LieferantTyp = lieferant.Typ,
                        Notiz = b.Notiz,
                        WareneingangSubmitted = b.Eingegangen,
                        Positionen = b.Positionen.Select((p, index) => new AIT2BestellPositionLightPoco
                        {
                            VorgangsPositionNummer = index + 1,
                            ArtikelTypNr = ArtikelByPzn(p.PZN).ArtikelTypNr,
                            Menge = p.Menge,
                            Notiz = p.Notiz
                        }).ToList()
                    };
                }).ToList(),
                Artikel = _state.Bestellungen.SelectMany(b => b.Positionen).Select(p => p.PZN).Distinct()
                    .Select(pzn => ToPoco(ArtikelByPzn(pzn))).ToList()
            };
        }

        #endregion

        #region Commands

        /// <summary>
        /// Adds each position's quantity to the article's standard location and marks the named
        /// orders as received. A receipt already booked (same Guid) is not booked again.
        /// </summary>
        public void CreateWareneingang(AIT2WareneingangLightPoco wareneingang)
        {
            if (wareneingang?.Positionen == null)
                throw new ArgumentException("Der Wareneingang enthält keine Positionen.");
            if (_state.VerbuchteBelege.Contains(wareneingang.Guid))
                return;

            List<BestellungData> bestellungen = (wareneingang.Bestellungen ?? new List<AIT2BestellungLightPoco>())
                .Where(b => b.VorgangsNummer != null)
                .Select(b => _state.Bestellungen.FirstOrDefault(o => o.VorgangsNummer == b.VorgangsNummer)
                             ?? throw new ArgumentException("Die Bestellung " + b.VorgangsNummer + " ist nicht bekannt."))
                .ToList();
            var zugaenge = new List<Tuple<ArtikelData, int>>();
            foreach (AIT2WareneingangPositionLightPoco position in wareneingang.Positionen)
            {
                if (position.Menge < 0)
                    throw new ArgumentException("Negative Menge im Wareneingang.");
                ArtikelData artikel = PositionArtikel(position.ArtikelTypNr, position.Strichcode);
                if (artikel != null)
                    zugaenge.Add(Tuple.Create(artikel, position.Menge));
            }

            string beleg = bestellungen.Count > 0 ? string.Join(", ", bestellungen.Select(b => b.VorgangsNummer)) : "ohne Bestellung";
            foreach (Tuple<ArtikelData, int> zugang in zugaenge)
            {
                LagerstandData lager = StandardLager(zugang.Item1);
                Buche(zugang.Item1, lager, lager.Menge + zugang.Item2, "Wareneingang", beleg, null);
            }
            bestellungen.ForEach(b => b.Eingegangen = true);
            _state.VerbuchteBelege.Add(wareneingang.Guid);
        }

        public void CreateOrderFor(IList<NachbestellungInfoLightPocoV1> createOrder, string erpUserId, string positionsNotiz)
        {
            if (createOrder == null || createOrder.Count == 0)
                throw new ArgumentException("Die Bestellung enthält keine Positionen.");
            foreach (NachbestellungInfoLightPocoV1 position in createOrder)
            {
                if (!_state.Artikel.Any(a => a.PZN == position.PZN))
                    throw new AIT2ElementNotFoundException("Kein Artikel mit PZN " + position.PZN + ".");
                if (position.Menge <= 0)
                    throw new ArgumentException("Die Bestellmenge muss größer als 0 sein.");
            }
            _state.Nachbestellungen.AddRange(createOrder.Select(p => new NachbestellungData
            {
                Zeit = DateTime.Now,
                PZN = p.PZN,
                Menge = p.Menge,
                ErpUserId = erpUserId,
                Notiz = positionsNotiz
            }));
        }

        /// <summary>
        /// Sets the stock of each given location (or, without locations, the total) to the new
        /// quantity, booked with the reason and the user.
        /// </summary>
        public void ExecuteLagerkorrektur(AIT2LagerstaendeLightPocoV1 neueLagerstaende, LagerkorrekturGrundLightPocoV1 grund, UserLightPocoV1 user)
        {
            RequireAIT2();
            if (neueLagerstaende == null)
                throw new ArgumentException("Keine Lagerstände angegeben.");
            ArtikelData artikel = Artikel(neueLagerstaende.ArtikelTypNr);
            LagerkorrekturGrundLightPocoV1 g = _state.LagerkorrekturGruende.FirstOrDefault(x => x.Id == grund?.Id)
                ?? throw new AIT2ElementNotFoundException("Kein Lagerkorrekturgrund " + grund?.Id + ".");
            UserLightPocoV1 u = _state.Benutzer.FirstOrDefault(x => x.Id == user?.Id)
                ?? throw new AIT2ElementNotFoundException("Kein Benutzer " + user?.Id + ".");

            if (neueLagerstaende.List == null || neueLagerstaende.List.Count == 0)
            {
                LagerstandData lager = StandardLager(artikel);
                Buche(artikel, lager, lager.Menge + neueLagerstaende.GesamtLagerstand - artikel.Gesamt, "Lagerkorrektur", g.Name, u.Name);
                return;
            }
            var neu = neueLagerstaende.List.Select(l => Tuple.Create(Lagerort(l.Lagerort?.ID), l.Lagerstand)).ToList();
            foreach (Tuple<LagerorteLightPocoV3, int> l in neu)
            {
                Buche(artikel, LagerAn(artikel, l.Item1), l.Item2, "Lagerkorrektur", g.Name, u.Name);
            }
        }

        public void UpdateVerkaufsLagerKapazitaet(ArtikelVerkaufsLagerLightKapazitaetPoco capacity)
        {
            if (capacity == null || capacity.Capacity < 0)
                throw new ArgumentException("Die Kapazität darf nicht negativ sein.");
            Artikel(capacity.ArtikelNr).VerkaufsLagerKapazitaet = capacity.Capacity;
        }

        public void CreateInventurvormerkung(int artikelTypNr)
        {
            RequireAIT2();
            Artikel(artikelTypNr);
            if (!_state.Inventurvormerkungen.Contains(artikelTypNr))
                _state.Inventurvormerkungen.Add(artikelTypNr);
        }

        /// <summary>
        /// Books the counted quantities of a Stichtagsinventur under its start; GetInvGebuchtFor
        /// sums them. A list already booked (same Guid) is not booked again.
        /// </summary>
        public void SubmitStichtagsinventurliste(InventurLightPocoV1 inventur)
        {
            if (inventur?.Inventurliste == null)
                throw new ArgumentException("Die Inventur enthält keine Positionen.");
            if (_state.VerbuchteBelege.Contains(inventur.Guid))
                return;
            var zaehlungen = inventur.Inventurliste.Select(p =>
            {
                if (p.Menge < 0)
                    throw new ArgumentException("Negative Zählmenge.");
                return new ZaehlungData
                {
                    Beleg = inventur.Guid,
                    InventurStartUtc = ToUtc(inventur.Start),
                    ArtikelTypNr = PositionArtikel(p.ArtikelTypNr, p.Strichcode)?.ArtikelTypNr,
                    Strichcode = p.Strichcode?.Code,
                    Menge = p.Menge
                };
            }).ToList();
            _state.Stichtagszaehlungen.AddRange(zaehlungen);
            _state.VerbuchteBelege.Add(inventur.Guid);
        }

        /// <summary>
        /// Sets the stock of each counted position's location to the counted quantity and takes the
        /// position off its list; a list with no positions left is closed.
        /// </summary>
        public void SubmitPermInventurliste(PermInventurLightPocoV2 liste)
        {
            PermInventurData inventur = _state.PermanenteInventuren.FirstOrDefault(i => i.Id == liste?.Id)
                ?? throw new AIT2ElementNotFoundException("Keine Erfassungsliste " + liste?.Id + ".");
            if (_state.VerbuchteBelege.Contains(liste.Guid))
                return;
            var gezaehlt = (liste.Erfassungsliste ?? new List<PermInventurErfassungslisteLightPocoV2>())
                .Where(p => p.Erfasst)
                .Select(p => Tuple.Create(Artikel(p.ArtikelTypNr ?? 0), Lagerort(p.Lagerort?.ID), p.Menge))
                .ToList();
            foreach (Tuple<ArtikelData, LagerorteLightPocoV3, int> p in gezaehlt)
            {
                Buche(p.Item1, LagerAn(p.Item1, p.Item2), p.Item3, "Permanente Inventur " + inventur.Id, null, null);
                inventur.Positionen.RemoveAll(x => x.PZN == p.Item1.PZN && x.Lagerort == p.Item2.ID);
            }
            if (inventur.Positionen.Count == 0)
                _state.PermanenteInventuren.Remove(inventur);
            _state.VerbuchteBelege.Add(liste.Guid);
        }

        /// <summary>
        /// The target location becomes the article's location of its kind (Vorrat or Verkauf) holding
        /// Amount; the rest of the unchanged total stays on the location of the other kind.
        /// </summary>
        public void UpdateLagerortForArtikelList(UmlagerungPocoV1 umlagerungPoco)
        {
            LagerorteLightPocoV3 ziel = Lagerort(umlagerungPoco?.Lagerort?.ID);
            var umlagerungen = (umlagerungPoco.UmlagerungInformation ?? Enumerable.Empty<AIT2ArtikelLightUmlagerungInfoPocoV1>()).Select(info =>
            {
                ArtikelData artikel = Artikel(info.ArtikelNr);
                if (info.Amount < 0 || info.Amount > artikel.Gesamt)
                    throw new ArgumentException("Umlagerung von " + info.Amount + " Stück bei " + artikel.Gesamt + " Stück Lagerstand.");
                if (info.Amount != artikel.Gesamt && !artikel.Lager.Any(l => IsVorrat(l) != ziel.IsVorrat))
                    throw new ArgumentException("Der Artikel " + artikel.Name + " hat kein " + (ziel.IsVorrat ? "Verkaufslager." : "Vorratslager."));
                return Tuple.Create(artikel, info.Amount);
            }).ToList();

            foreach (Tuple<ArtikelData, int> u in umlagerungen)
            {
                ArtikelData artikel = u.Item1;
                int gesamt = artikel.Gesamt;
                foreach (LagerstandData alt in artikel.Lager.Where(l => IsVorrat(l) == ziel.IsVorrat && l.Lagerort != ziel.ID).ToList())
                {
                    Buche(artikel, alt, 0, "Umlagerung", null, null);
                    artikel.Lager.Remove(alt);
                }
                LagerstandData neu = LagerAn(artikel, ziel);
                if (!ziel.IsVorrat)
                    neu.Standard = true;
                Buche(artikel, neu, u.Item2, "Umlagerung", null, null);
                LagerstandData rest = artikel.Lager.FirstOrDefault(l => IsVorrat(l) != ziel.IsVorrat);
                if (rest != null)
                    Buche(artikel, rest, rest.Menge + gesamt - artikel.Gesamt, "Umlagerung", null, null);
            }
        }

        #endregion

        #region State helpers

        private void RequireAIT2()
        {
            if (_state.Mode != AIT2DataServiceModeEnum.AIT2)
                throw new AIT2NotSupportedInDSModeException(_state.Mode, "Im Modus " + _state.Mode + " nicht verfügbar.");
        }

        private ArtikelData Artikel(int artikelTypNr)
        {
            return _state.Artikel.FirstOrDefault(a => a.ArtikelTypNr == artikelTypNr)
                ?? throw new AIT2ElementNotFoundException("Kein Artikel mit ArtikelTypNr " + artikelTypNr + ".");
        }

        private ArtikelData ArtikelByPzn(int pzn)
        {
            return _state.Artikel.First(a => a.PZN == pzn);
        }

        private LagerorteLightPocoV3 Lagerort(string id)
        {
            return _state.Lagerorte.FirstOrDefault(l => l.ID == id)
                ?? throw new AIT2ElementNotFoundException("Kein Lagerort " + id + ".");
        }

        private bool IsVorrat(LagerstandData lager) => Lagerort(lager.Lagerort).IsVorrat;

        private IEnumerable<ArtikelData> FindArtikel(AIT2StrichcodeLightPoco strichcode)
        {
            return BarcodeTools.FindArtikel2(strichcode,
                pzn => _state.Artikel.Where(a => a.PZN == pzn),
                (code, matchType, exclude) => _state.Artikel.Where(a => a.Strichcodes
                    .Append(new AIT2StrichcodeLightPoco { Typ = AIT2StrichcodeEnum.Code39, Code = a.PZN.ToString("D7") })
                    .Any(s => s.Code == code.Code && (exclude == null || !exclude.Contains(s.Typ)) && (!matchType || s.Typ == code.Typ))))
                .Distinct();
        }

        /// <summary>
        /// A position names its article by ArtikelTypNr (which must exist) or by a code (which may
        /// belong to no article: then null).
        /// </summary>
        private ArtikelData PositionArtikel(int? artikelTypNr, AIT2StrichcodeLightPoco strichcode)
        {
            if (artikelTypNr != null)
                return _state.Artikel.FirstOrDefault(a => a.ArtikelTypNr == artikelTypNr)
                    ?? throw new ArgumentException("Kein Artikel mit ArtikelTypNr " + artikelTypNr + ".");
            if (strichcode?.Code == null)
                throw new ArgumentException("Position ohne Artikel und ohne Code.");
            return FindArtikel(strichcode).FirstOrDefault();
        }

        /// <summary>
        /// The article's standard location; an article without any gets one on the first sales location.
        /// </summary>
        private LagerstandData StandardLager(ArtikelData artikel)
        {
            LagerstandData lager = artikel.Lager.FirstOrDefault(l => l.Standard)
                ?? artikel.Lager.FirstOrDefault(l => !IsVorrat(l))
                ?? artikel.Lager.FirstOrDefault();
            if (lager == null)
            {
                lager = LagerAn(artikel, _state.Lagerorte.First(l => !l.IsVorrat));
                lager.Standard = true;
                lager.AutoAngelegt = true;
            }
            return lager;
        }

        private static LagerstandData LagerAn(ArtikelData artikel, LagerorteLightPocoV3 lagerort)
        {
            LagerstandData lager = artikel.Lager.FirstOrDefault(l => l.Lagerort == lagerort.ID);
            if (lager == null)
            {
                lager = new LagerstandData { Lagerort = lagerort.ID };
                artikel.Lager.Add(lager);
            }
            return lager;
        }

        private void Buche(ArtikelData artikel, LagerstandData lager, int menge, string art, string grund, string benutzer)
        {
            _state.Buchungen.Add(new BuchungData
            {
                Zeit = DateTime.Now,
                Art = art,
                ArtikelTypNr = artikel.ArtikelTypNr,
                Lagerort = lager.Lagerort,
                Vorher = lager.Menge,
                Nachher = menge,
                Grund = grund,
                Benutzer = benutzer
            });
            lager.Menge = menge;
        }

        private static DateTime ToUtc(DateTime time)
        {
            return time.Kind == DateTimeKind.Utc ? time : time.ToUniversalTime();
        }

        #endregion

        #region Mapping

        private AIT2ArtikelLightPocoV3 ToPoco(ArtikelData a)
        {
            return new AIT2ArtikelLightPocoV3
            {
                ArtikelTypNr = a.ArtikelTypNr,
                PZN = a.PZN,
                Artikel = a.Name,
                Lagerstand = a.Gesamt,
                AEP = a.AEP,
                VP = a.VP,
                Notizen = new List<string>(),
                Besorger = new List<AIT2BesorgerEintragLightPoco>(),
                Verfallkontrolle = a.Verfallkontrolle,
                AusserVerkehr = a.AusserVerkehr,
                Lagerhinweis = a.Lagerhinweis,
                Rezeptzeichen = a.Rezeptzeichen,
                Strichcodes = a.Strichcodes.Select(s => new AIT2StrichcodeLightPoco { Typ = s.Typ, Code = s.Code }).ToList(),
                Arzneityp = a.Arzneityp,
                IsLagerArtikel = a.Lager.Count > 0
            };
        }

        private AIT2LagerstaendeLightPocoV2 ToLagerstaende(ArtikelData a)
        {
            return new AIT2LagerstaendeLightPocoV2
            {
                ArtikelTypNr = a.ArtikelTypNr,
                GesamtLagerstand = a.Gesamt,
                VerkaufsLagerKapazitaet = a.VerkaufsLagerKapazitaet,
                List = a.Lager.Select(l => new AIT2LagerstandLightPocoV2
                {
                    Lagerort = ToPoco(Lagerort(l.Lagerort)),
                    IsDefaultLagerortForArtikel = l.Standard,
                    IsAutoCreatedNotRemoved = l.AutoAngelegt,
                    Lagerstand = l.Menge
                }).ToList()
            };
        }

        private static LagerorteLightPocoV3 ToPoco(LagerorteLightPocoV3 l)
        {
            return new LagerorteLightPocoV3 { ID = l.ID, Kuerzel = l.Kuerzel, Name = l.Name, IsVorrat = l.IsVorrat };
        }

        private static LagerorteLightPocoV2 ToPocoV2(LagerorteLightPocoV3 l)
        {
            return new LagerorteLightPocoV2 { ID = l.ID, Kuerzel = l.Kuerzel, Name = l.Name };
        }

        #endregion
    }
}
