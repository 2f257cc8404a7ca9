using System.Collections.Generic;
using System.Threading.Tasks;
using DalsaVia.Services.Exceptions;
using VelviTix.Data;
using VelviTix.Service.current;

namespace DalsaVia.Services.Impl
{
    /// <summary>
    /// Sends orders to the server ERP. The device has no user login, so no ERP user and no
    /// position note are given.
    /// </summary>
    public class BestellService : IBestellService
    {
        private readonly IAIT2WareneingangsLightServiceCommand _commandService;

        public BestellService(IAIT2WareneingangsLightServiceCommand commandService)
        {
            _commandService = commandService;
        }

        public Task CreateOrderFor(IList<NachbestellungInfoLightPocoV1> order)
        {
            return Task.Factory.StartNew(() =>
            {
                ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Bestellen")
                    .Execute(() => _commandService.CreateOrderFor(order, null, null));
            });
        }
    }
}
