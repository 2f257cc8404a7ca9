/*
 * v2 article query contract that inherits GetSortiment and GetLagerstand from the v1 contract and
 * adds FindByStrichcode, which returns a list of articles.
 */
using System.Collections.Generic;
using System.ServiceModel;
using AIT2.Poco.Light;
using VelviTix.Service.v1;

namespace VelviTix.Service.v2
{
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery : v1.IAIT2ArtikelLightServiceQuery
    {
        [OperationContract]
        List<AIT2ArtikelLightPoco> FindByStrichcode( AIT2StrichcodeLightPoco strichcode );
    }
}
