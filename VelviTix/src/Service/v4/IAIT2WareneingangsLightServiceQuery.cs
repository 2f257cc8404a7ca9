using System.ServiceModel;

namespace VelviTix.Service.v4
{
    /// <summary>
    /// Version v4 of this contract: the operations of v3.
    /// </summary>
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceQuery : v3.IAIT2WareneingangsLightServiceQuery
    {
    }
}
