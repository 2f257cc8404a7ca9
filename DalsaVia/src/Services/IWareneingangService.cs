/*
 * Declares a goods-receipt session. FindBestellungen yields a tuple of order and article lists,
 * and CreateSession takes those same two list types. The caller then awaits SubmitSession or calls
 * CancelSession.
 */
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Persistence;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services
{
  /// <summary>
  /// Dienst zur Abwicklung des Wareneingangs.
  /// </summary>
  public interface IWareneingangService
  {
    string RealmName { get; }

    WareneingangEntity CurrentSession { get; }
    
    Task<Tuple<List<AIT2BestellungLightPocoV2>, List<AIT2ArtikelLightPocoV3>>> FindBestellungen();
    void CreateSession(List<AIT2BestellungLightPocoV2> bestellungen, List<AIT2ArtikelLightPocoV3> artikel);
    Task SubmitSession();
    void CancelSession();
    void Reset();
  }
}
