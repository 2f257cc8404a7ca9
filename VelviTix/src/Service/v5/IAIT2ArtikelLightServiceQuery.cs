using System.ServiceModel;

namespace VelviTix.Service.v5
{
    /// <summary>
    /// Version v5 of this contract: the operations of v4.
    /// </summary>
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery : v4.IAIT2ArtikelLightServiceQuery
    {
    }
}
