/*
 * WCF contract with the v7 article query's six operations, except that GetSortiment and
 * FindByStrichcode return AIT2ArtikelLightPocoV3 lists. The Lagerstaende operations keep
 * AIT2LagerstaendeLightPocoV2.
 */
#region Using Directives

using AIT2.Poco.Light;
using VelviTix.Data;
using VelviTix.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v8
{
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery
    {
        [OperationContract]
        List<AIT2ArtikelLightPocoV3> GetSortiment();
        /// <summary>
        /// The signature is unchanged since v6: the nullable int result can be null, so callers
        /// must check it.
        /// </summary>
        [OperationContract]
        int? GetLagerstand(int artikelTypNr);
        [OperationContract]
        List<AIT2ArtikelLightPocoV3> FindByStrichcode(AIT2StrichcodeLightPoco strichcode);

        [OperationContract]
        AIT2LagerstaendeLightPocoV2 GetDetailedLagerstand(int artikelTypNr);

        [OperationContract]
        List<AIT2LagerstaendeLightPocoV2> GetSortimentWithDetailedLagerstand();

        [OperationContract]
        [FaultContract(typeof(AIT2NotSupportedInDSModeException))]
        List<LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende();
    }
}
