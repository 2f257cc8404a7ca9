/*
 * Declares an inventory session service. CreateSession takes one capture list plus lists of
 * articles and storage locations to build CurrentSession. SubmitSession completes that session
 * asynchronously, and CancelSession ends it synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AIT2.Poco.Light;
using VelviTix.Data;
using DalsaVia.Persistence;

namespace DalsaVia.Services
{
  public interface IPermanenteInventurService
  {
    string RealmName { get; }

    PermanenteInventurEntity CurrentSession { get; }

    Task CreateInventurvormerkung(int artikelTypNr);
    Task<PermInventurenLightPocoV4> FindErfassungslisten();
    void CreateSession(PermInventurLightPocoV2 erfassungsliste, List<AIT2ArtikelLightPocoV3> artikel, List<LagerorteLightPocoV2> lagerorte);
    Task SubmitSession();
    void CancelSession();

    void Reset();
  }
}
