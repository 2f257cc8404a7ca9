/*
 * Declares a lookup that maps a service name to an int version.
 */
namespace DalsaVia.Services
{
  public interface IVersionService
  {
    int GetServiceVersion(string name);
  }
}
