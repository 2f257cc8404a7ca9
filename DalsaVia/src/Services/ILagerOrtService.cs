/*
 * Loads storage locations asynchronously as light pocos.
 */
using VelviTix.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DalsaVia.Services
{
    public interface ILagerOrtService
    {
        Task<IEnumerable<LagerorteLightPocoV3>> GetLagerorteLightPocos();
    }
}
