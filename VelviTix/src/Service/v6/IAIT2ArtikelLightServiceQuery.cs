/*
 * WCF contract with six operations returning article data, from the whole Sortiment down to one
 * artikelTypNr or an AIT2StrichcodeLightPoco match; here the article lists use
 * AIT2ArtikelLightPocoV2 and the detailed Lagerstand results use AIT2LagerstaendeLightPocoV1.
 */
#region Using Directives

using AIT2.Poco.Light;
using VelviTix.Data;
using VelviTix.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;

#endregion Using Directives

namespace VelviTix.Service.v6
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
        AIT2LagerstaendeLightPocoV1 GetDetailedLagerstand(int artikelTypNr);

        [OperationContract]
        List<AIT2LagerstaendeLightPocoV1> GetSortimentWithDetailedLagerstand();

        [OperationContract]
        [FaultContract(typeof(AIT2NotSupportedInDSModeException))]
        List<LagerkorrekturGrundLightPocoV1> GetLagerkorrekturGruende();
    }
}
