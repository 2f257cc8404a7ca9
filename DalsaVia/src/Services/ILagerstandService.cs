/*
 * Declares a stock-level service. BeginUpdate returns nothing while WaitForUpdate yields a bool,
 * which splits starting a refresh from awaiting its result. Loaded records are exposed as a
 * read-only int-keyed dictionary, and a correction or a capacity edit is submitted as an awaitable
 * task.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelviTix.Data;
using DalsaVia.Services.Exceptions;

namespace DalsaVia.Services
{
  public interface ILagerstandService
  {
    void BeginUpdate();
    Task<bool> WaitForUpdate();

    Task<AIT2LagerstaendeLightPocoV2> GetDetailedLagerstand(int artikelTypNr);
    Task<List<LagerkorrekturGrundLightPocoV1>> GetLagerkorrekturGruende();
    Task ExecuteEditVerkaufsLagerKapazitaet(ArtikelVerkaufsLagerLightKapazitaetPoco newCapacityInformation);
    Task ExecuteLagerkorrektur(AIT2LagerstaendeLightPocoV2 neueLagerstaende, LagerkorrekturGrundLightPocoV1 grund, UserLightPocoV1 user);

    IReadOnlyDictionary<int, AIT2LagerstaendeLightPocoV2> Sortiment { get; }

    bool IsUpdating { get; }

    bool? LastUpdateSuccessful { get; }

    DateTime? LastSuccessfulUpdate { get; }

    RemoteException LastException { get; }

    Task Reset();
  }
}
