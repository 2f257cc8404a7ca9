/*
 * App features checked through IAppFeatureService, both with the local IsEnabled and with the
 * asynchronous server version check.
 */
namespace DalsaVia
{
    public enum FeatureFlag
    {
        Stichtagsinventur,
        Umlagerung,
        AMVS,
        PermanenteInventur,
        Sichtkontrolle,
        Help,
        Wifi,
        Settings,
        PositionMenu_ListeKamera,
        PositionMenu_Lagerkorrektur,
        PositionMenu_Inventurvormerkung,
        PositionMenu_Preisetikett,
        Wareneingang_OhneBestellung
    }
}
