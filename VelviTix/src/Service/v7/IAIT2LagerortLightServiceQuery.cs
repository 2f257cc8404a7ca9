/*
 * WCF contract with one parameterless operation whose LagerorteLightPocoV3 items are typed as
 * IEnumerable rather than List.
 */
#region Using Directives

using VelviTix.Data;
using System.Collections.Generic;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v7
{
    [ServiceContract]
    public interface IAIT2LagerortLightServiceQuery
    {
        [OperationContract]
        IEnumerable<LagerorteLightPocoV3> GetLagerorteLightPocos();
    }
}
