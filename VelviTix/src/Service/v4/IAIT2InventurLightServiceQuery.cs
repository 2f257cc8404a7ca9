/*
 * Extends the v3 inventory query with GetPermanenteInventuren, which returns
 * PermInventurenLightPocoV1 holding the lists and base articles.
 */
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Service.v4;
using VelviTix.Service.v3;

namespace VelviTix.Service.v4
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceQuery : v3.IAIT2InventurLightServiceQuery
    {
        [OperationContract]
        PermInventurenLightPocoV1 GetPermanenteInventuren();
    }
}
