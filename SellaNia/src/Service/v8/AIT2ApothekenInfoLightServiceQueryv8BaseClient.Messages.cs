/*
 * Gives this generated client its connection-lost and wrong-configuration messages, both read from
 * the shared client exception resource.
 */
using SellaNia.DataContracts.Exceptions.v9;

namespace SellaNia.Service.v8
{
    public partial class AIT2ApothekenInfoLightServiceQueryv8BaseClient
    {
        private static string LostInternal => AIT2ClientExceptionResource.AIT2LostWCFRemoteException;

        private static string ConfigurationWrongInternal => AIT2ClientExceptionResource.AIT2DataServiceConfigurationException;
    }
}
