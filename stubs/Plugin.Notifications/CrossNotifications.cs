// Stands in for Plugin.Notifications.CrossNotifications of the Plugin.Notifications package (not served
// here): no device vibrates; the last vibration is recorded.
using System.Threading;

namespace Plugin.Notifications
{
    public static class CrossNotifications
    {
        public static Notifications Current { get; } = new Notifications();
    }

    public class Notifications
    {
        private int _vibrationCount;

        /// <summary>
        /// Length in milliseconds of the last vibration asked for.
        /// </summary>
        public int LastVibration { get; private set; }

        public int VibrationCount => _vibrationCount;

        public void Vibrate(int ms)
        {
            LastVibration = ms;
            Interlocked.Increment(ref _vibrationCount);
        }
    }
}
