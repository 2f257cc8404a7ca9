using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelviTix.Data;
using DalsaVia.Persistence;

namespace DalsaVia.Services
{
  /// <summary>
  /// Runs a cut-off-date stocktaking session against a range of articles loaded beforehand.
  /// </summary>
  public interface IStichtagsinventurService
  {
    string RealmName { get; }

    StichtagsinventurEntity CurrentSession { get; }

    IReadOnlyList<AIT2ArtikelLightPocoV3> Sortiment { get; }

    /// <summary>
    /// Null until UpdateSortiment has succeeded.
    /// </summary>
    DateTime? LatestSortiment { get; }

    DateTime? LastSessionStart { get; }

    /// <summary>
    /// vortagFortsetzen decides whether the suggested start continues the previous day's count.
    /// </summary>
    DateTime GetInventurStartVorschlag(bool vortagFortsetzen);

    Task UpdateSortiment();
    void CreateSession(DateTime start);
    Task SubmitSession();
    void CancelSession();

    /// <summary>
    /// Holt die bereits gebuchte Inventur für einen Artikel aus der aktuellen Session.
    /// </summary>
    /// <param name="artikelTypNr">Artikel-Nummer des Artikels.</param>
    /// <returns>Gebuchte Inventur.</returns>
    Task<int> GetInvGebucht(int artikelTypNr);
    void Reset();
  }
}
