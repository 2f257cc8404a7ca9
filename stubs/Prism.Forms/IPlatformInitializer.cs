// Stands in for Prism.IPlatformInitializer from Prism.Forms (not served here).
using Prism.Ioc;

namespace Prism
{
    /// <summary>
    /// Lets the platform head register its own types before the app registers its types.
    /// </summary>
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}
