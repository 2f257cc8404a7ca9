/*
 * Looks up a FeatureFlag locally and asynchronously checks the server ERP version for it.
 */
using System.Threading.Tasks;

namespace DalsaVia.Services
{
    public interface IAppFeatureService
    {
        bool IsEnabled(FeatureFlag flag);

        Task<bool> CheckServerERPVersionSatisfied(FeatureFlag flag);
    }
}
