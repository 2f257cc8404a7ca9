using System.ServiceModel;

namespace VelviTix.Service.v2
{
    /// <summary>
    /// Version v2 of this contract: the operations of v1.
    /// </summary>
    [ServiceContract]
    public interface IAIT2WareneingangsLightServiceCommand : v1.IAIT2WareneingangsLightServiceCommand
    {
    }
}
