/*
 * Asks the status service for its current state and turns each state that cannot serve requests
 * into an exception, so the clients' calls stop before they reach their channel.
 */
using SellaNia.Exceptions;
using VelviTix.StatusService.current;

namespace SellaNia.Helper
{
    internal class StatusHolder : IStatusHolder
    {

        readonly IAIT2StatusLightService _statusService;

        public StatusHolder(IAIT2StatusLightService statusService)
        {
            _statusService = statusService;
        }

        public void EnsureConnected()
        {
            // The holder keeps no state of its own, so every check asks the status service again.
            AIT2.AIT2DataServiceStatusEnum status = _statusService.GetStatus();
            switch (status)
            {
                case AIT2.AIT2DataServiceStatusEnum.LoadingDataService:
                case AIT2.AIT2DataServiceStatusEnum.WaitForFullUpdate:
                case AIT2.AIT2DataServiceStatusEnum.OfflineNoData:
                    // These three states get the loading subtype, so callers can tell a service
                    // that is still starting from one in an unknown state and still catch both as
                    // not-ready.
                    throw new AIT2DataServiceLoadingException($"Das DataService ist noch nicht bereit ({status}).");

                case AIT2.AIT2DataServiceStatusEnum.Online:
                case AIT2.AIT2DataServiceStatusEnum.Offline:
                case AIT2.AIT2DataServiceStatusEnum.Forwarding:
                    // Offline passes, while OfflineNoData is rejected above.
                    break;
                default:
                    throw new AIT2DataServiceNotReadyException($"Das DataService befindet sich in einem ungültigen Zustand: {status}");
            }
        }
    }
}
