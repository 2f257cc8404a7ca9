/*
 * Declares backups of everything or of one named part, each returning an int.
 */
namespace DalsaVia.Services
{
  public interface IRealmDiagnosticsService
  {
    int BackupAll();
    int BackupPart(string name);
  }
}
