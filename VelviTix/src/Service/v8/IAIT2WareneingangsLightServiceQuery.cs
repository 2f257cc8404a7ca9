/*
 * WCF contract with a single parameterless operation returning one BestaetigteBestellungenV4
 * object.
 */
#region Using Directives

using VelviTix.Data;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v8
{
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceQuery
    {
        [OperationContract]
        BestaetigteBestellungenV4 GetBestaetigteBestellungen();
    }
}
