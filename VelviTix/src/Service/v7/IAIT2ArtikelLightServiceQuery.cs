/*
 * WCF contract with the same six operations as the v6 article query, except that
 * GetDetailedLagerstand and GetSortimentWithDetailedLagerstand return AIT2LagerstaendeLightPocoV2.
 * It does not inherit from v6, so every operation is declared again here.
 */
#region Using Directives

using AIT2.Poco.Light;
using VelviTix.Data;
using VelviTix.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v7
{
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery
    {
        [OperationContract]
        List<AIT2ArtikelLightPocoV2> GetSortiment();
        [OperationContract]
        int? GetLagerstand(int artikelTypNr);
        [OperationContract]
        List<AIT2ArtikelLightPocoV2> FindByStrichcode(AIT2StrichcodeLightPoco strichcode);

        [OperationContract]
        AIT2LagerstaendeLightPocoV2 GetDetailedLagerstand(int artikelTypNr);

        [OperationContract]
        List<AIT2LagerstaendeLightPocoV2> GetSortimentWithDetailedLagerstand();

        /// <summary>
        /// This is the only operation in this contract that declares a fault.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(AIT2NotSupportedInDSModeException))]
        List<LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende();
    }
}
