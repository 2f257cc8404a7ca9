using System.ServiceModel;

namespace VelviTix.Service.v8
{
    /// <summary>
    /// Version v8 of this contract: the operations of v7.
    /// </summary>
    [ServiceContract]
    public interface IAIT2InventurLightServiceCommand : v7.IAIT2InventurLightServiceCommand
    {
    }
}
