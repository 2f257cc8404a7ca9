/*
 * Extends the v3 inventory command with SubmitPermInventurliste, which takes a
 * PermInventurLightPocoV1 and declares no FaultContract of its own.
 */
using System.ServiceModel;
using VelviTix.Data;
using VelviTix.Service.v3;

namespace VelviTix.Service.v4
{
    [ServiceContract]
    public interface IAIT2InventurLightServiceCommand : v3.IAIT2InventurLightServiceCommand
    {
        [OperationContract]
        void SubmitPermInventurliste( PermInventurLightPocoV1 liste );
    }
}
