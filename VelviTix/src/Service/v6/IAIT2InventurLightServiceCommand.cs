using System.ServiceModel;

namespace VelviTix.Service.v6
{
    /// <summary>
    /// Version v6 of this contract: the operations of v5.
    /// </summary>
    [ServiceContract]
    public interface IAIT2InventurLightServiceCommand : v5.IAIT2InventurLightServiceCommand
    {
    }
}
