using System.ServiceModel;

namespace VelviTix.Service.v3
{
    /// <summary>
    /// Version v3 of this contract: the operations of v2.
    /// </summary>
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery : v2.IAIT2ArtikelLightServiceQuery
    {
    }
}
