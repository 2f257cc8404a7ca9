// Stands in for Android.Media (RingtoneManager, Ringtone) and Android.Database.ICursor of Mono.Android:
// the device's notification tones are the titles in AndroidStandIn.Host.NotificationTones; a tone
// that plays is added to Host.Sounds.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using AndroidStandIn;

namespace Android.Database
{
    public interface ICursor
    {
        int Count { get; }
    }
}

namespace Android.Media
{
    public enum RingtoneType
    {
        Notification = 2
    }

    public class Ringtone : Java.Lang.Object
    {
        private readonly string _title;

        internal Ringtone(string title)
        {
            _title = title;
        }

        public string GetTitle(Context context) => _title;

        public void Play() => Host.AddSound(_title);
    }

    public class RingtoneManager : Java.Lang.Object
    {
        private const string DefaultNotificationUri = "content://settings/system/notification_sound";
        private List<string> _titles = new List<string>();

        public RingtoneManager(Context context)
        {
        }

        /// <summary>
        /// Lists the device's tones of that type; only notification tones are installed here.
        /// </summary>
        public void SetType(RingtoneType type)
        {
            lock (Host.Gate)
                _titles = type == RingtoneType.Notification ? Host.NotificationTones.ToList() : new List<string>();
        }

        public Database.ICursor Cursor => new TitleCursor(_titles.Count);

        public Ringtone GetRingtone(int position) => position >= 0 && position < _titles.Count ? new Ringtone(_titles[position]) : null;

        public static Net.Uri GetDefaultUri(RingtoneType type) => type == RingtoneType.Notification ? Net.Uri.Parse(DefaultNotificationUri) : null;

        public static Ringtone GetRingtone(Context context, Net.Uri uri)
        {
            return uri?.ToString() == DefaultNotificationUri ? new Ringtone("Default") : null;
        }

        private sealed class TitleCursor : Database.ICursor
        {
            public TitleCursor(int count)
            {
                Count = count;
            }

            public int Count { get; }
        }
    }
}
