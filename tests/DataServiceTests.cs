using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using AIT2DataService;
using AIT2.Poco.Light;
using Unity;
using VelviTix.Data;
using VelviTix.Exceptions;
using VelviTix.Service.current;
using Xunit;

namespace DalsaVia.Tests
{
    /// <summary>
    /// The SellaNia clients, set up by SellaNia's own container set-up, against the data server stand-in
    /// on a free loopback port.
    /// </summary>
    public class DataServiceTests
    {
        /// <summary>
        /// Gives each test a fresh container aimed at its own server's BaseUri; the versions the
        /// set-up reports are not used here.
        /// </summary>
        private static IUnityContainer Clients(DataServiceHost server)
        {
            var container = new UnityContainer();
            SellaNia.Services.AIT2DataServiceClients.SetupContainer(container, server.BaseUri, out Dictionary<string, int> versions);
            return container;
        }

        [Fact]
        public void GoodsReceiptAddsItsQuantityToTheStock()
        {
            // Port 0 lets the host pick a free port; the using block disposes the host when the
            // test ends.
            using (DataServiceHost server = DataServiceHost.Start(0, DataServiceHost.ShippedDataFile("ait2.json")))
            {
                IUnityContainer clients = Clients(server);
                var artikelQuery = clients.Resolve<IAIT2ArtikelLightServiceQuery>();
                var bestellQuery = clients.Resolve<IAIT2WareneingangsLightServiceQuery>();

                List<AIT2ArtikelLightPocoV3> sortiment = artikelQuery.GetSortiment();
                // The test relies on the shipped data holding at least one confirmed order with a
                // position; First throws otherwise.
                AIT2BestellungLightPocoV2 bestellung = bestellQuery.GetBestaetigteBestellungen().Bestellungen.First();
                AIT2BestellPositionLightPoco position = bestellung.Positionen.First();
                // Single throws unless exactly one assortment article has the position's type
                // number.
                AIT2ArtikelLightPocoV3 artikel = sortiment.Single(a => a.ArtikelTypNr == position.ArtikelTypNr);
                Assert.False(bestellung.WareneingangSubmitted);

                // The receipt sends the V2 order converted back to its V1 form and books the
                // ordered quantity without scans; Menge.Value throws if the position has no
                // quantity.
                clients.Resolve<IAIT2WareneingangsLightServiceCommand>().CreateWareneingang(new AIT2WareneingangLightPoco
                {
                    Guid = Guid.NewGuid(),
                    Bestellungen = new List<AIT2BestellungLightPoco> { AIT2BestellungLightPocoV2.ToV1(bestellung) },
                    Positionen = new List<AIT2WareneingangPositionLightPoco>
                    {
                        new AIT2WareneingangPositionLightPoco { ArtikelTypNr = artikel.ArtikelTypNr, Menge = position.Menge.Value, Scans = new List<AIT2ArtikelScanPoco>() }
                    }
                });

                // The stock read back must be the old stock plus the ordered quantity, e.g. 20 in
                // stock and 5 ordered must give 25.
                Assert.Equal(artikel.Lagerstand + position.Menge, artikelQuery.GetLagerstand(artikel.ArtikelTypNr.Value));
                // The same order, found again by its VorgangsNummer, must now report the receipt
                // as submitted.
                Assert.True(bestellQuery.GetBestaetigteBestellungen().Bestellungen.Single(b => b.VorgangsNummer == bestellung.VorgangsNummer).WareneingangSubmitted);
            }
        }

        [Fact]
        public void UnknownArticleAnswersWithTheFaultTheClientsMap()
        {
            using (DataServiceHost server = DataServiceHost.Start(0, DataServiceHost.ShippedDataFile("ait2.json")))
            {
                // The test relies on article number 999999 being absent from the shipped data.
                IUnityContainer clients = Clients(server);

                // Declared as [FaultContract]: the client rethrows the server's exception.
                Assert.Throws<AIT2ElementNotFoundException>(() => clients.Resolve<IAIT2ArtikelLightServiceCommand>()
                    .UpdateVerkaufsLagerKapazitaet(new ArtikelVerkaufsLagerLightKapazitaetPoco { ArtikelNr = 999999, Capacity = 5 }));
                // Not declared: ExceptionDetail naming the server's exception type.
                var fault = Assert.Throws<FaultException<ExceptionDetail>>(() => clients.Resolve<IAIT2ArtikelLightServiceQuery>().GetDetailedLagerstand(999999));
                // ExceptionDetail.Type carries the full name of the server's exception type, so
                // the client can still tell which error occurred.
                Assert.Equal(typeof(AIT2ElementNotFoundException).FullName, fault.Detail.Type);
            }
        }

        [Fact]
        public void StockTakeCountsAreAnsweredByGetInvGebuchtFor()
        {
            using (DataServiceHost server = DataServiceHost.Start(0, DataServiceHost.ShippedDataFile("ait2.json")))
            {
                IUnityContainer clients = Clients(server);
                var command = clients.Resolve<IAIT2InventurLightServiceCommand>();
                // Counts the first assortment article; ArtikelTypNr.Value throws if it has no type
                // number.
                int artikelTypNr = clients.Resolve<IAIT2ArtikelLightServiceQuery>().GetSortiment().First().ArtikelTypNr.Value;
                // The start is today at 08:00 local time; the query below passes it as UTC, so
                // uploads and query must name the same instant.
                DateTime start = DateTime.Today.AddHours(8);
                // Each call builds a new upload with a fresh Guid, the shared start and one
                // position for the article with the given quantity.
                Func<int, InventurLightPocoV1> zaehlung = menge => new InventurLightPocoV1
                {
                    Guid = Guid.NewGuid(),
                    Start = start,
                    Inventurliste = new List<InventurPositionLightPocoV1> { new InventurPositionLightPocoV1 { ArtikelTypNr = artikelTypNr, Menge = menge } }
                };

                // Two devices count the same article; the second one's upload is repeated.
                command.SubmitStichtagsinventurliste(zaehlung(4));
                // Kept in a variable so that the repeated upload carries the same Guid.
                InventurLightPocoV1 zweites = zaehlung(3);
                command.SubmitStichtagsinventurliste(zweites);
                command.SubmitStichtagsinventurliste(zweites);

                // 4 from the first upload plus 3 from the second gives 7: repeating the upload
                // with the same Guid adds nothing more, while a different Guid does.
                Assert.Equal(7, clients.Resolve<IAIT2InventurLightServiceQuery>().GetInvGebuchtFor(artikelTypNr, start.ToUniversalTime()));
            }
        }
    }
}
