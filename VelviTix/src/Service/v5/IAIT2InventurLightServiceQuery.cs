/*
 * Extends the v3 inventory query rather than v4, with a GetPermanenteInventuren that returns
 * PermInventurenLightPocoV2.
 */
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Service.v3;

namespace VelviTix.Service.v5
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceQuery : v3.IAIT2InventurLightServiceQuery
    {
        [OperationContract]
        PermInventurenLightPocoV2 GetPermanenteInventuren();
    }
}
