/*
 * Read-only app build and device identity values, plus a call that restarts the app.
 */
namespace DalsaVia.Dependencies
{
    public interface ISystemAPI
    {
        string VersionNumber { get; }

        int BuildNumber { get; }

        string CommitID { get; }

        string CommitIDShort { get; }

        string DeviceName { get; }

        string DeviceSerialNumber { get; }

        void RebootApp();
    }
}
