using System.ServiceModel;

namespace VelviTix.StatusService.current
{
    /// <summary>
    /// The contract the app uses now; it is the newest version, v1.
    /// </summary>
    [ServiceContract]
    public interface IAIT2StatusLightService : v1.IAIT2StatusLightService
    {
    }
}
