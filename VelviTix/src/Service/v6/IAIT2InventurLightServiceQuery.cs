/*
 * Extends the v3 IAIT2InventurLightServiceQuery with one operation returning a
 * PermInventurenLightPocoV3, so all v3 operations stay part of this contract.
 */
#region Using Directives

using VelviTix.Data;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v6
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceQuery : v3.IAIT2InventurLightServiceQuery
    {
        [OperationContract]
        PermInventurenLightPocoV3 GetPermanenteInventuren();
    }
}
