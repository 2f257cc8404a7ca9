/*
 * Sends a list of reorder info pocos as an order asynchronously.
 */
using VelviTix.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services
{
    public interface IBestellService
    {
        Task CreateOrderFor(IList<NachbestellungInfoLightPocoV1> order);
    }
}
