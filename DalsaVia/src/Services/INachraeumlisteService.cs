/*
 * Declares a session service. CreateSession takes a sequence of entries for CurrentSession, which
 * is later either submitted as a task with a partial-reset flag or cancelled synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalsaVia.Persistence;
using DalsaVia.ViewModels.Sichtkontrolle.Data;

namespace DalsaVia.Services
{
  public interface INachraeumlisteService
  {
    string RealmName { get; }

    NachraeumListeEntity CurrentSession { get; }

    void CreateSession(IEnumerable<NachraeumListeInformation> nrlInfo);
    Task SubmitSession(bool resetPartially);
    void CancelSession();
    void Reset();
  }
}
