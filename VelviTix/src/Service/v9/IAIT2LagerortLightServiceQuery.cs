using System.ServiceModel;

namespace VelviTix.Service.v9
{
    /// <summary>
    /// Version v9 of this contract: the operations of v8.
    /// </summary>
    [ServiceContract]
    public interface IAIT2LagerortLightServiceQuery : v8.IAIT2LagerortLightServiceQuery
    {
    }
}
