/*
 * Declares a session with argument-free creation, async submit, synchronous cancel and reset.
 */
using System.Threading.Tasks;
using DalsaVia.Persistence;

namespace DalsaVia.Services
{
  public interface ISichtkontrolleService
  {
    SichtkontrolleEntity CurrentSession { get; }

    void CreateSession();
    Task SubmitSession();
    void CancelSession();
    void Reset();
  }
}
