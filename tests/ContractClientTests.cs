/*
 * Checks that SellaNia's container set-up reports the contract versions it registered and hands
 * out a v9 client for each current service contract and the v1 client for the status service. The
 * test makes no service calls; it only resolves the registrations and compares their concrete
 * types.
 */
using System.Collections.Generic;
using Unity;
using Xunit;

namespace DalsaVia.Tests
{
    public class ContractClientTests
    {
        [Fact]
        public void SetupContainerMapsEveryCurrentContractToItsV9Client()
        {
            var container = new UnityContainer();
            // Port 1 on loopback serves nothing here; the address only has to be well formed for
            // the set-up to build its clients. The out dictionary gives, per service name, the
            // version number it registered.
            SellaNia.Services.AIT2DataServiceClients.SetupContainer(container, "http://127.0.0.1:1/", out Dictionary<string, int> versions);

            // StatusService at version 1 and the main Service at version 9 match the v1 and v9
            // client types expected below.
            Assert.Equal(1, versions["StatusService"]);
            Assert.Equal(9, versions["Service"]);
            // Keyed by each current contract interface and valued by the exact client class the
            // container must return for it; a contract without an entry here goes unchecked.
            var current = new Dictionary<System.Type, System.Type>
            {
                [typeof(VelviTix.Service.current.IAIT2ApothekenInfoLightServiceQuery)] = typeof(SellaNia.Service.v9.AIT2ApothekenInfoLightServiceQueryv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2ArtikelLightServiceCommand)] = typeof(SellaNia.Service.v9.AIT2ArtikelLightServiceCommandv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2ArtikelLightServiceQuery)] = typeof(SellaNia.Service.v9.AIT2ArtikelLightServiceQueryv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2InventurLightServiceCommand)] = typeof(SellaNia.Service.v9.AIT2InventurLightServiceCommandv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2InventurLightServiceQuery)] = typeof(SellaNia.Service.v9.AIT2InventurLightServiceQueryv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2LagerortLightServiceCommand)] = typeof(SellaNia.Service.v9.AIT2LagerortLightServiceCommandv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2LagerortLightServiceQuery)] = typeof(SellaNia.Service.v9.AIT2LagerortLightServiceQueryv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2UserLightServiceQuery)] = typeof(SellaNia.Service.v9.AIT2UserLightServiceQueryv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2WareneingangsLightServiceCommand)] = typeof(SellaNia.Service.v9.AIT2WareneingangsLightServiceCommandv9BaseClient),
                [typeof(VelviTix.Service.current.IAIT2WareneingangsLightServiceQuery)] = typeof(SellaNia.Service.v9.AIT2WareneingangsLightServiceQueryv9BaseClient),
                [typeof(VelviTix.StatusService.current.IAIT2StatusLightService)] = typeof(SellaNia.StatusService.v1.AIT2StatusLightServicev1BaseClient),
            };
            foreach (var pair in current)
            {
                // IsType demands the exact type, so a subclass or a wrapper registered in place of
                // the base client fails the test.
                Assert.IsType(pair.Value, container.Resolve(pair.Key));
            }
        }
    }
}
