// Stands in for Prism.Services.IDependencyService of Prism.Forms (not served here): hands on to
// Xamarin.Forms' DependencyService.
namespace Prism.Services
{
    public interface IDependencyService
    {
        T Get<T>() where T : class;
    }

    internal sealed class DependencyService : IDependencyService
    {
        public T Get<T>() where T : class
        {
            return Xamarin.Forms.DependencyService.Get<T>();
        }
    }
}
