/*
 * Declares a relocation session with argument-free CreateSession, awaitable SubmitSession,
 * synchronous CancelSession and Reset, and a string RealmName.
 */
using DalsaVia.Persistence;
using System.Threading.Tasks;

namespace DalsaVia.Services
{
  /// <summary>
  /// Dienst zum Ausführen einer Umlagerung.
  /// </summary>
  public interface IUmlagerungService
  {
    string RealmName { get; }

    UmlagerungEntity CurrentSession { get; }
    
    void CreateSession();
    Task SubmitSession();
    void CancelSession();
    void Reset();
  }
}
