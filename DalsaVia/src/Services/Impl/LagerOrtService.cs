/*
 * Fetches the storage locations from the server query service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalsaVia.Services.Exceptions;
using VelviTix.Data;
using VelviTix.Service.current;

namespace DalsaVia.Services.Impl
{
    public class LagerOrtService : ILagerOrtService
    {
        private readonly IAIT2LagerortLightServiceQuery _queryService;

        public LagerOrtService(IAIT2LagerortLightServiceQuery queryService)
        {
            _queryService = queryService;
        }

        public Task<IEnumerable<LagerorteLightPocoV3>> GetLagerorteLightPocos()
        {
            // Runs the blocking query on the thread pool; failures pass through the exception
            // wrapper with a German message and surface when the task is awaited.
            return Task.Factory.StartNew(() =>
                ExceptionHandler.WrapInRemoteExceptionWithUserMsg("beim Abfragen der Lagerorte")
                    .Execute(() => _queryService.GetLagerorteLightPocos()));
        }
    }
}
