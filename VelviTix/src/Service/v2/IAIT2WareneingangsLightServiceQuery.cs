/*
 * v2 query contract returning BestaetigteBestellungenV2; unlike the v2 article query, it does not
 * inherit its v1 counterpart.
 */
using System.ServiceModel;
using AIT2.Poco.Light;
using VelviTix.Data;

namespace VelviTix.Service.v2
{
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceQuery
    {
        [OperationContract]
        BestaetigteBestellungenV2 GetBestaetigteBestellungen();
    }
}
