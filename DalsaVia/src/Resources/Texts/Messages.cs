/*
 * Static table of German loading texts, each keyed by a view model's class name. The dictionary
 * uses the default case-sensitive comparer, so a key must match the class name exactly, and a view
 * model with no entry has no text here.
 */
using System.Collections.Generic;

namespace DalsaVia.Resources.Texts
{
    /// <summary>
    /// Both order-selection view models share the same text; entries are plain strings without
    /// placeholders.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Text shown while a page loads, by the name of its view model.
        /// </summary>
        public static readonly Dictionary<string, string> PageLoading = new Dictionary<string, string>
        {
            ["StartPageViewModel"] = "Verbindung zum Server wird hergestellt",
            ["WifiPageViewModel"] = "WLANs werden gesucht",
            ["StichtagsinventurStartPageViewModel"] = "Stichtagsinventur wird geladen",
            ["StichtagsinventurPageViewModel"] = "Zählliste wird geladen",
            ["PermanenteInventurStartPageViewModel"] = "Erfassungslisten werden geladen",
            ["PermanenteInventurPageViewModel"] = "Erfassungsliste wird geladen",
            ["AITBestellauswahlPageViewModel"] = "Bestellungen werden geladen",
            ["AIT2BestellauswahlPageViewModel"] = "Bestellungen werden geladen",
            ["WareneingangPageViewModel"] = "Wareneingang wird geladen",
            ["UmlagerungPageViewModel"] = "Lagerorte werden geladen",
            ["SichtkontrollePageViewModel"] = "Sichtkontrolle wird geladen",
            ["NachraeumListePageViewModel"] = "Nachräumliste wird geladen",
            ["EinstellungenPageViewModel"] = "Einstellungen werden geladen"
        };
    }
}
