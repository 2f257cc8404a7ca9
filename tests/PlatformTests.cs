using System;
using DalsaVia.Dependencies;
using Xamarin.Forms;
using Xunit;

namespace DalsaVia.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void MainActivityRegistersTheAndroidServicesOfEveryDependency()
        {
            using (new AppRun())
            {
                foreach (Type dependency in new[] { typeof(IBarcodeScanner), typeof(IFileSystem), typeof(INotificationPlayer), typeof(IPhysicalKeyboard), typeof(IPicker), typeof(ISystemAPI), typeof(IWifiAPI) })
                {
                    // Get is generic, so reflection builds Get<T> for each Type at run time,
                    // called inside Host.Run.
                    object service = AndroidStandIn.Host.Run(() => typeof(DependencyService).GetMethod(nameof(DependencyService.Get))
                        .MakeGenericMethod(dependency).Invoke(null, new object[] { DependencyFetchTarget.GlobalInstance }));
                    Assert.Equal(typeof(Droid.MainActivity).Assembly, service.GetType().Assembly);
                }
            }
        }
    }
}
