/*
 * Declares the integer-backed enumerations used by the article, stock, order and barcode records.
 * Most members carry explicit numbers, so any stored or transmitted integer depends on those
 * numbers and not on declaration order. Several enums reuse a member name with a different number,
 * so values must be converted between enums by name, not by casting. Examples are Dienstleistung
 * and Gutschein in the two article-type enums, and Haendisch in the two Verfallkontrolle enums. Of
 * these enums, only AIT2StrichcodeEnum and AIT2LagerhinweisEnum are tested by logic shown here, in
 * BarcodeTools and AIT2ArtikelLightPoco.
 */
namespace AIT2
{
    public enum AIT2ArtikelInventurvormerkungStatusEnum
    {
        OK = 0,
        TypFalsch = 1,
        BereitsVorgemerkt = 2,
        AndererFehler = 3,
    }
    public enum AIT2ArtikelNotizTypEnum
    {
        Bezeichnung = 0,
        Zusatztext = 1,
        NotizInt = 2,
        ShopKennz = 3,
        Inhaltsstoff = 4,
        NotizExt = 5,
        ShopBez = 6,
        ShopZusatz = 7,
        Verkaufsinfo = 8,
        NoShowMFN = 9,
        Synonyme = 10,
    }
    public enum AIT2ArtikelStatusEnum
    {
        Sortiment = 0,
        Sortiment_MindesteBestandUnterschritten = 1,
        KeinSortiment_BestandVorhanden = 2,
        KeinSortiment = 3,
    }
    /// <summary>
    /// This enum and AIT2ArtikelTypTypEnum share the names Dienstleistung and Gutschein. Here they
    /// are 4 and 5; in AIT2ArtikelTypTypEnum they are 3 and 15, so a cast between the two enums
    /// changes the meaning.
    /// </summary>
    public enum AIT2ArtikelTypEnum
    {
        OhneAngabe = 0,
        Taxansatz = 1,
        StandardArtikel = 2,
        MagistralerArtikel = 3,
        Dienstleistung = 4,
        Gutschein = 5,
        Rabatt = 6,
        SonderPZN = 7,
    }
    public enum AIT2ArtikelTypTypEnum
    {
        OhneAngabe = 0,
        Fertigarzneimittel = 1,
        Rezeptur = 2,
        Dienstleistung = 3,
        EigenerArtikel = 4,
        Hilfsmittel = 5,
        Verbandsstoff = 6,
        Homoeopathie = 7,
        Stueckelung = 8,
        Noctu = 9,
        BTM = 10,
        Beschaffungskosten = 11,
        Einzelimport = 12,
        HilfsmittelZumVerbrauch = 13,
        /// <summary>
        /// Wiegen am AIT
        /// </summary>
        EinwiegerFuerAIT = 14,
        /// <summary>
        /// Nutzen mit Anmelden
        /// </summary>
        Gutschein = 15,
    }
    public enum AIT2ArzneiTypEnum
    {
        Rx = 0,
        OTC = 1,
        /// <summary>
        /// Freiverkäuflich, OTC = Over the counter
        /// </summary>
        Frei = 2,
    }

    public enum AIT2BestandslogTypEnum
    {
        Wareneingang = 0,
        Verkauf = 1,
        Inventur = 2,
        Lagerkorrektur = 3,
        Inventurliste = 4,
    }
    public enum AIT2BestandslogTypTypEnum
    {
        Anlegen = 0,
        Storno = 1,
        Aendern = 2,
        VerfallAendern = 3,
        LagerortAendern = 4,
        Verfall = 5,
        Lieferung = 6,
        VerfallLagerort = 7,
        BestandVerfallLagerort = 8,
        BestandLagerplanLagerort = 9,
        BestandLagerplan = 10,
        LagerortLagerplan = 11,
        Lagerplan = 12,
    }

    public enum AIT2BestellplanIntervallArtEnum
    {
        Keine = 0,
        Taeglich = 1,
        Woechentlich = 2,
        Monatlich = 3
    }

    /// <summary>
    /// Shares 0 (Großhandel) and 1 (Direkt) with AIT2LieferantTypEnum. The value 2 means
    /// GroßhandelUndDirekt here but Unbekannt there, so a cast between them is only correct for 0
    /// and 1.
    /// </summary>
    public enum AIT2BezugEnum
    {
        Großhandel = 0,
        Direkt = 1,
        GroßhandelUndDirekt = 2
    }
    public enum AIT2DataServiceStatusEnum
    {
        LoadingDataService = 0,
        Forwarding = 1,
        OfflineNoData = 2,
        Offline = 3,
        WaitForFullUpdate = 4,
        Online = 5,
    }
    public enum AIT2DopingEnum
    {
        KeineAngabe = 0,
        UnbedingtesEinnahmeverbot = 1,
        BedingtesEinnahmeverbot = 2,
    }
    public enum AIT2ErstattungsKodexEnum
    {
        OhneAngabe = 0,
        GreenBox = 1,
        YellowBox = 2,
        RedBox = 3,
        NoBox = 4,
    }
    public enum AIT2FieldCategoryEnum
    {
        Identifikation = 0,
        Information = 1,
        Klassifikation = 2,
        Einkauf = 3,
        Lager = 4,
        Preise = 5,
        Suche = 6,
        Andere = 7
    }
    public enum AIT2FieldRelationType
    {
        None = 0,
        RelatedService = 1,
    }
    public enum AIT2HaltbarkeitEnum
    {
        KeineAngabe = 0,
        Kleiner2Jahre = 1,
    }
    /// <summary>
    /// Members are not consecutive: Left is 0, Right is 10 and Center is 30. Ordering by value
    /// gives Left, Right, Center, and an integer such as 1 casts to an unnamed value.
    /// </summary>
    public enum AIT2HorizontalAlignment
    {
        Right = 0xA,
        Left = 0x0,
        Center = 30
    }
    /// <summary>
    /// AIT2ArtikelLightPoco.IsKuehlKalt counts every value except Ohne, including any member added
    /// later, as a storage hint that is set.
    /// </summary>
    public enum AIT2LagerhinweisEnum
    {
        Ohne = 0,
        Kuehl = 1,
        Kalt = 2,
        Tiefkuehlen = 3,
    }
    public enum AIT2LagerortTypEnum
    {
        Apotheke = 0,
        Vorratslager = 1,
        Verkaufslager = 2,
        /// <summary>
        /// Übergabebereich für Box-Absteller
        /// </summary>
        Uebergabebereich = 3
    }
    public enum AIT2LieferantTypEnum
    {
        Großhandel = 0,
        Direkt = 1,
        Unbekannt = 2
    }
    public enum AIT2MFNKonfigTypEnum
    {
        EigeneApotheke = 0,
        MFNPartner = 1,
    }
    /// <summary>
    /// The underlying numbers are positions 0 to 3 and differ from the numbers in the member names;
    /// for example, MWSt20 is stored as 3. Map by member, not by arithmetic on the value.
    /// </summary>
    public enum AIT2MWStEnum
    {
        MWSt0 = 0,
        MWSt10 = 1,
        MWSt13 = 2,
        MWSt20 = 3
    }
    public enum AIT2MindestansatzEnum
    {
        AquaPurificata = 0,
        Arzneitaxe = 1,
        NichtInArzneitaxe = 2,
    }
    public enum AIT2NachfrageArtEnum
    {
        Besorger = 0,
        Nullverkauf = 1,
    }
    public enum AIT2PZNTypEnum
    {
        OffiziellDatendienst = 0,
        Eigenartikel = 1,
        SoftwareSonderartikel = 2,
        GroßhandelsartikelSonderpharmanummern = 3,
    }
    public enum AIT2PharmInfoTypeEnum
    {
        Sisix = 0,
        Nemix = 1,
    }
    public enum AIT2PreisKennzEnum
    {
        OhneAngabe = 0,
        Arzneimittel = 1,
        ArzneimittelOhneHoechstpreis = 2,
        Fabriksabgabe = 3,
        Preismeldeverfahren = 4,
        Geltungsarzneimittel = 5,
        Refaktievereinbarung = 6,
        KontrollierteAnwendung = 7,
        APOSORTArtikel = 8,
    }
    public enum AIT2PreisTypEnum
    {
        FAP = 0,
        AEP = 1,
        eEP = 2,
        KKP = 3,
        AVP = 4,
        eVP = 5,
        NettoVP1 = 6,
        NettoVP2 = 7,
        NettoVP3 = 8,
        NettoVP4 = 9,
        NettoVP5 = 10,
        KiloPreis = 11
    }
    /// <summary>
    /// BarcodeTools.FindArtikel searches EAN8, EAN13, UPC, GTIN and PPN as plain codes and applies
    /// prefix rules to Code39. For Code128, PZN, CDCode25 and UpcEanExtension5Digit it returns an
    /// empty result.
    /// </summary>
    public enum AIT2StrichcodeEnum
    {
        EAN8 = 0,
        EAN13 = 1,
        UPC = 2,

        Code39 = 3,

        GTIN = 4,
        PPN = 5,
        Code128 = 6,
        PZN = 7,
        CDCode25 = 8,
        UpcEanExtension5Digit = 9
    }
    public enum AIT2TaxKennzeichenEnum
    {
        OhneAngabe = 0,
        Arzneimittel = 1,
        FreierArtikel = 2,
        Einwieger = 3,
        Homoeopathie = 4,
    }
    /// <summary>
    /// Here Automatisch is 0 and Haendisch is 1, while AIT2VerfallkontrolleDatenbankEnum uses 1 for
    /// Automatik and 2 for Haendisch, so the two enums are not interchangeable by cast.
    /// </summary>
    public enum AIT2VerfallkontrolleAutomatikEnum
    {
        Automatisch = 0,
        Haendisch = 1,
    }

    /// <summary>
    /// The database codes in the member comments are not in member order (1→120, 2→122, 3→121,
    /// 4→123), so converting needs a lookup table, not a fixed offset.
    /// </summary>
    public enum AIT2VerfallkontrolleDatenbankEnum
    {
        KeineAngabe = 0,
        /// <summary>
        /// 120 bei Datenbank Apotheke
        /// </summary>
        Automatik = 1,
        /// <summary>
        /// 122 bei Datenbank Apotheke
        /// </summary>
        Haendisch = 2,
        /// <summary>
        ///  121 bei Datenbank Apotheke
        /// </summary>
        KeineAutomatisch = 3,
        /// <summary>
        ///  123 bei Datenbank Apotheke
        /// </summary>
        KeineHaendisch = 4,
    }
    public enum AIT2Visibility
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2,
    }
    public enum AIT2WarengruppeEnum
    {
        OhneAngabe = 0,
        ErsteHilfe = 1,
        SonstigeArtikel = 2,
        Kosmetik = 3,
        Lebensmittel = 4,
        Veterinaerprodukte = 5
    }
    public enum AIT2WarenverzeichnisEnum
    {
        OhneAngabe = 0,
        WVZ1Arzneimittel = 1,
        /// <summary>
        /// Homöopathisches Arzneimittel
        /// </summary>
        WVZ2Homoeopathie = 2,
        /// <summary>
        /// Ergänzungssortiment
        /// </summary>
        WVZ3Ergaenzungssortiment = 3
    }

    public enum RetoureKennzeichenEnum
    {
        Unbekannt = 0,
        Lagerbereinigung = 1,
        Ablaufware = 2,
        KurzerAblauf = 3,
        FalscheWareGeliefert = 4,
        Bestellfehler = 5,
        BeschaedigteWareGeliefert = 6,
        Industrie = 7,
        Differenz = 8,
        ReparaturReklamation = 9
    }
}
