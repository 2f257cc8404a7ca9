/*
 * Permission flag and three directory paths that the platform layer provides for file access.
 */
namespace DalsaVia.Dependencies
{
    public interface IFileSystem
    {
        bool HasPermission { get; }

        string DownloadDirectory { get; }

        string ExternalStorageDirectory { get; }

        string InternalDirectory { get; }
    }
}
