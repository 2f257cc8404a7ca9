/*
 * WCF contract with a single parameterless operation returning one BestaetigteBestellungenV3
 * object.
 */
#region Using Directives

using VelviTix.Data;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v6
{
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceQuery
    {
        [OperationContract]
        BestaetigteBestellungenV3 GetBestaetigteBestellungen();
    }
}
