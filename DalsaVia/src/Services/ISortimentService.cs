/*
 * Mirrors the stock-level service's refresh and status members but holds its range as a read-only
 * list. Stock lookup returns a nullable int, and barcode lookup returns a list of articles.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Services.Exceptions;

namespace DalsaVia.Services
{
  public interface ISortimentService
  {
    void BeginUpdate();
    Task<bool> WaitForUpdate();

    Task<int?> GetLagerstand(int artikelTypNr);
    Task<List<AIT2ArtikelLightPocoV3>> FindByStrichcode(AIT2StrichcodeLightPoco strichcode);

    IReadOnlyList<AIT2ArtikelLightPocoV3> Sortiment { get; }

    bool IsUpdating { get; }

    bool? LastUpdateSuccessful { get; }

    DateTime? LastSuccessfulUpdate { get; }

    RemoteException LastException { get; }

    Task Reset();
  }
}
