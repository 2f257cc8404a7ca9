/*
 * Declares the server status contract. ConnectToServer, optionally as a reconnect, sits beside
 * synchronous getters for the mode and the data-service status. It also exposes the client's
 * version numbers, the server's supported version collections and the URI.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AIT2;
using DalsaVia.Resources.Enums;

namespace DalsaVia.Services
{
  public interface IStatusService
  {
    Task ConnectToServer(bool reconnect = false);

    /// <summary>
    /// Abfragen, welcher Anwendungsmodus aktuell durch den Server vorgegeben ist.
    /// </summary>
    /// <returns>Anwendungsmodus.</returns>
    ApplicationMode GetMode();
    AIT2DataServiceStatusEnum GetStatus();

    bool IsKeyboardCollapsed { get; set; }

    int ContractClientVersion { get; }

    int StatusClientVersion { get; }

    IReadOnlyCollection<int> ContractServerVersions { get; }

    IReadOnlyCollection<int> StatusServerVersions { get; }

    string URI { get; }
  }
}
