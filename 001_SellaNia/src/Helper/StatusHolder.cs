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

        /// <summary>
        /// Throws unless the service reports one of the three Ready states. Any status not listed
        /// here, including new enum values, is treated as invalid.
        /// </summary>
        public void EnsureConnected()
        {
            JALVORA.AIT2DataServiceStatusEnum status = _statusService.GetStatus();
            switch (status)
            {
                case JALVORA.AIT2DataServiceStatusEnum.Starting:
                case JALVORA.AIT2DataServiceStatusEnum.WaitService:
                case JALVORA.AIT2DataServiceStatusEnum.Updating:
                    // These are temporary states. The loading exception derives from the not-ready
                    // exception, so callers can catch either one.
                    throw new AIT2DataServiceLoadingException($"Das DataService ist noch nicht bereit ({status}).");

                case JALVORA.AIT2DataServiceStatusEnum.ReadyOnline:
                case JALVORA.AIT2DataServiceStatusEnum.ReadyOffline:
                case JALVORA.AIT2DataServiceStatusEnum.ReadyOfflineAndOnline:
                    break;
                default:
                    throw new AIT2DataServiceNotReadyException($"Das DataService befindet sich in einem ungültigen Zustand: {status}");
            }
        }
    }
}
