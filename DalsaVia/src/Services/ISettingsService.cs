/*
 * Declares application settings. Handedness, display options and expiry periods have setters. The
 * operating number, name, mode and two server Version objects are read-only. Async loaders sit
 * beside them for server settings, the number, the mode and the user list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelviTix.Data;
using DalsaVia.Resources.Enums;

namespace DalsaVia.Services
{
  public interface ISettingsService
  {
    /// <summary>
    /// This is nullable, so it can be null, while GetBetriebsnummer's Task&lt;int&gt; always yields
    /// a plain int.
    /// </summary>
    int? Betriebsnummer { get; }

    string ApothekenName { get; }

    ApplicationMode Modus { get; }

    bool IsLeftHanded { get; set; }

    bool WareneingangVPAnzeigen { get; set; }

    bool WareneingangSortierteErfassung { get; set; }

    AIT2LagerortLabelEnum LagerortBezeichnung { get; set; }

    bool InventurVPAnzeigen { get; set; }

    AIT2SollBestandAnzeigenEnum SollBestandAnzeigenTyp { get; set; }

    /// <summary>
    /// Each expiry period exists both as a read-only TimeSpan and as a settable month count.
    /// </summary>
    TimeSpan VerfallWarnfrist { get; }

    int VerfallWarnfristMonate { get; set; }

    TimeSpan VerfallAblehnungsfrist { get; }

    int VerfallAblehnungsfristMonate { get; set; }

    Version ServerERPSystemVersion { get; }

    Version ServerDatabaseVersion { get; }

    WifiState WifiState { get; set; }

    Task LoadServerSettings(bool refresh = false);

    /// <summary>
    /// Asynchron die Betriebsnummer von der Datenquelle holen.
    /// </summary>
    /// <returns>Betriebsnummer.</returns>
    Task<int> GetBetriebsnummer();

    /// <summary>
    /// Asynchron den Modus mit der Datenquelle abgleichen und zurückgeben.
    /// </summary>
    /// <returns>Modus.</returns>
    Task<ApplicationMode> GetModus();

    Task<List<UserLightPocoV1>> GetUsers();

    void Reset();
  }
}
