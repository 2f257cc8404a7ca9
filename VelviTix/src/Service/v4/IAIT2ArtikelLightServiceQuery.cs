using System.ServiceModel;

namespace VelviTix.Service.v4
{
    /// <summary>
    /// Version v4 of this contract: the operations of v3.
    /// </summary>
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery : v3.IAIT2ArtikelLightServiceQuery
    {
    }
}
