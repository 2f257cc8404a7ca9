/*
 * Configurable fake status service. Mode and Status are plain settable properties that GetMode and
 * GetStatus return unchanged. Both client versions are fixed at 42, the server version lists are
 * null, and ConnectToServer completes at once.
 */
using AIT2;

using DalsaVia.Resources.Enums;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services.Mock
{
    public class StatusServiceMock : IStatusService
    {
        public ApplicationMode Mode { get; set; }

        public ApplicationMode GetMode()
        {
            return Mode;
        }

        public bool alreadyConnected = false;
        public Task ConnectToServer(bool reconnect = false)
        {
            // The non-short-circuit | evaluates both operands, and because the flag is only ever
            // set to true, it is true after the first call whatever reconnect is.
            if (!alreadyConnected | reconnect)
            {
                alreadyConnected = true;
            }
            return Task.CompletedTask;
        }
        public AIT2DataServiceStatusEnum Status { get; set; }
        public bool IsKeyboardCollapsed { get; set; }
        public int ContractClientVersion => 42;
        public int StatusClientVersion => 42;
        public IReadOnlyCollection<int> ContractServerVersions => null;
        public IReadOnlyCollection<int> StatusServerVersions => null;
        public string URI => "https://foo";
        public AIT2DataServiceStatusEnum GetStatus()
        {
            return Status;
        }
    }
}
