/*
 * WCF query contract whose GetGeneralInfo returns the V1 info contract with Betriebsnummer and
 * ApothekenName.
 */
using System.ServiceModel;
using VelviTix.Data;
namespace VelviTix.Service.v3
{
    [ServiceContract]
    public interface IAIT2ApothekenInfoLightServiceQuery
    {
        [OperationContract]
        AIT2ApothekenInfoLightPocoV1 GetGeneralInfo();
    }
}
