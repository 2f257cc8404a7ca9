/*
 * WCF contract with a single parameterless operation that lists UserLightPocoV1 entries.
 */
#region Using Directives

using VelviTix.Data;
using VelviTix.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v6
{
    [ServiceContract]
    public interface IAIT2UserLightServiceQuery
    {
        /// <summary>
        /// This call may return an AIT2NotSupportedInDSModeException fault in place of the list.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AIT2NotSupportedInDSModeException))]
        List<UserLightPocoV1> GetUsers();
    }
}
