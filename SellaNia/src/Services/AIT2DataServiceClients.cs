/*
 * Sets up the status service at v1 and the data service at v9 in one container, and reports each
 * chosen version number in versions under "StatusService" and "Service".
 */
using SellaNia.Helper;
using System.Collections.Generic;
using Unity;

namespace SellaNia.Services
{
    // use this class
    public class AIT2DataServiceClients
    {
        public static void SetupContainer(IUnityContainer container, string uri, out Dictionary<string, int> versions)
        {
            versions = new Dictionary<string, int>();
            versions["StatusService"] = 1;
            SellaNia.StatusService.v1.AIT2DataServiceClients.SetupContainer(container, uri, true);
            versions["Service"] = 9;
            SellaNia.Service.v9.AIT2DataServiceClients.SetupContainer(container, uri, true);
        }
    }

}
