/*
 * WCF status contract with four parameterless operations returning the AIT2DataServiceModeEnum and
 * the AIT2DataServiceStatusEnum. Two further operations, GetSupportedStatusLightVersions and
 * GetSupportedContractLightVersions, each return a ReadOnlyCollection<int>.
 */
#region Using Directives

using AIT2;
using AIT2.Poco.Tools;
using System.Collections.ObjectModel;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.StatusService.v1
{
    [ServiceContract]
    public interface IAIT2StatusLightService
    {
        [OperationContract]
        AIT2DataServiceModeEnum GetMode();

        [OperationContract]
        ReadOnlyCollection<int> GetSupportedStatusLightVersions();

        [OperationContract]
        ReadOnlyCollection<int> GetSupportedContractLightVersions();

        [OperationContract]
        AIT2DataServiceStatusEnum GetStatus();
    }
}
