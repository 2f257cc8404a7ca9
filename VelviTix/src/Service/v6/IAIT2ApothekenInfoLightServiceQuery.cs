/*
 * Query contract whose GetGeneralInfo returns the V2 info contract, which adds the database and
 * ERP system versions.
 */
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Service.v3;

namespace VelviTix.Service.v6
{
    [ServiceContract]
    public interface IAIT2ApothekenInfoLightServiceQuery
    {
        [OperationContract]
        AIT2ApothekenInfoLightPocoV2 GetGeneralInfo();
    }
}
