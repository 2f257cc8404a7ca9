/*
 * Platform hook that plays a notification through one parameterless call.
 */
namespace DalsaVia.Dependencies
{
    public interface INotificationPlayer
    {
        void Play();
    }
}
