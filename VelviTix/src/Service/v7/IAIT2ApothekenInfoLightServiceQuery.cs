using System.ServiceModel;

namespace VelviTix.Service.v7
{
    /// <summary>
    /// Version v7 of this contract: the operations of v6.
    /// </summary>
    [ServiceContract]
    public interface IAIT2ApothekenInfoLightServiceQuery : v6.IAIT2ApothekenInfoLightServiceQuery
    {
    }
}
