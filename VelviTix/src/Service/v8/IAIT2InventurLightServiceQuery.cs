/*
 * Extends the v3 IAIT2InventurLightServiceQuery with GetPermanenteInventuren, which returns
 * PermInventurenLightPocoV4 where the v6 contract returns PermInventurenLightPocoV3.
 */
#region Using Directives

using VelviTix.Data;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v8
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceQuery : v3.IAIT2InventurLightServiceQuery
    {
        [OperationContract]
        PermInventurenLightPocoV4 GetPermanenteInventuren();
    }
}
