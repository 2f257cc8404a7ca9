using System.ServiceModel;

namespace VelviTix.Service.current
{
    /// <summary>
    /// The contract the app uses now; it is the newest version, v9.
    /// </summary>
    [ServiceContract]
    public interface IAIT2ArtikelLightServiceQuery : v9.IAIT2ArtikelLightServiceQuery
    {
    }
}
