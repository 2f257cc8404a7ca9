/*
 * WCF service contract with two operations: GetSortiment returns a list of base article contracts,
 * and GetLagerstand returns a nullable integer for one ArtikelTypNr.
 */
using System.Collections.Generic;
using System.ServiceModel;
using AIT2.Poco.Light;

namespace VelviTix.Service.v1
{
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery
    {
        [OperationContract]
        List<AIT2ArtikelLightPoco> GetSortiment();

        [OperationContract]
        int? GetLagerstand( int artikelTypNr );
    }
}
