using VelviTix.Data;
using DalsaVia.Persistence;
using DalsaVia.Persistence.Mapper;
using DalsaVia.Services.Mappers;
using Realms;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services.Mock
{
    public class PermanenteInventurServiceMock : IPermanenteInventurService
    {
        public string RealmName { get; } = RealmHelper.PERMANENTE_INVENTUR;

        public PermanenteInventurEntity CurrentSession { get; private set; }

        public void CancelSession()
        {
            CurrentSession = null;
        }

        public void CreateSession(PermInventurLightPocoV2 erfassungsliste, List<AIT2ArtikelLightPocoV3> artikel, List<LagerorteLightPocoV2> lagerorte)
        {
            // Each call replaces any open session without a check, and the erfassungsliste,
            // artikel and lagerorte arguments are not read.
            CurrentSession = new PermanenteInventurEntity();
            CurrentSession.Id = "<unknown>";
            CurrentSession.Lagerorte.Add(new LagerortEntity() { ID = "1", Name = "Sichtwahl" });
            CurrentSession.Lagerorte.Add(new LagerortEntity() { ID = "2", Name = "Überlager" });
            // The four positions cross both sample articles with both locations: SortierIndex 1
            // and 2 use the first location and 3 and 4 the second. Each Lagerort is the same
            // LagerortEntity object held in Lagerorte, so the list and the positions share
            // instances.
            CurrentSession.Erfassungsliste.Add(new PermanenteInventurPositionEntity() { SortierIndex = 1, Artikel = WareneingangServiceMock.AGOPTON_KAPSELN.ToEntity(), Lagerort = CurrentSession.Lagerorte[0] });
            CurrentSession.Erfassungsliste.Add(new PermanenteInventurPositionEntity() { SortierIndex = 2, Artikel = WareneingangServiceMock.MED_VERIFICO.ToEntity(), Lagerort = CurrentSession.Lagerorte[0] });
            CurrentSession.Erfassungsliste.Add(new PermanenteInventurPositionEntity() { SortierIndex = 3, Artikel = WareneingangServiceMock.AGOPTON_KAPSELN.ToEntity(), Lagerort = CurrentSession.Lagerorte[1] });
            CurrentSession.Erfassungsliste.Add(new PermanenteInventurPositionEntity() { SortierIndex = 4, Artikel = WareneingangServiceMock.MED_VERIFICO.ToEntity(), Lagerort = CurrentSession.Lagerorte[1] });
        }

        public Task<PermInventurenLightPocoV4> FindErfassungslisten()
        {
            // Returns one empty PermInventurLightPocoV2 in an already completed task, so callers
            // always see exactly one list to choose.
            return Task.FromResult(new PermInventurenLightPocoV4() { Inventuren = new List<PermInventurLightPocoV2>() { new PermInventurLightPocoV2() } });
        }

        public Task SubmitSession()
        {
            CurrentSession = null;
            return Task.CompletedTask;
        }

        public void Reset()
        {
            CurrentSession = null;
        }

        /// <summary>
        /// Accepts any article number and completes at once without recording anything.
        /// </summary>
        public Task CreateInventurvormerkung(int artikelTypNr)
        {
            return Task.CompletedTask;
        }
    }
}
