/*
 * WCF query contract whose single operation returns BestaetigteBestellungenV1, which pairs orders
 * with base articles.
 */
using System.ServiceModel;
using VelviTix.Data;

namespace VelviTix.Service.v1
{
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceQuery
    {
        [OperationContract]
        BestaetigteBestellungenV1 GetBestaetigteBestellungen();
    }
}
