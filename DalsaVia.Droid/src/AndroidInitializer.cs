/*
 * Gives Prism the Android platform's container registrations; this initializer registers no types.
 */
using Android.Content;
using Prism;
using Prism.Ioc;

namespace DalsaVia.Droid
{
    public class AndroidInitializer : IPlatformInitializer
    {
        #region IPlatformInitializer implementation

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        #endregion
    }
}
