/*
 * Plays a notification sound, preferring the installed notification tone titled Zirconium and
 * falling back to the system's default notification sound. Initialize must run with a context
 * before Play, and the chosen tone is stored in a static field shared by all instances. Both
 * methods swallow every exception, so a missing or failing tone leaves the app silent instead of
 * crashing.
 */
using DalsaVia.Dependencies;
using Android.Content;
using Android.Media;
using Android.Net;
using System;

namespace DalsaVia.Droid
{
    public class NotificationPlayer : INotificationPlayer
    {
        private const string RINGTONE_TITLE = "Zirconium"; // Aus der "Zirkonium.ogg" resultierender Eintrag im Titel, wenn als Klingelton/Benachrichtigungston ausgewählt

        private static Ringtone _ringtone;

        public static void Initialize(Context context)
        {
            try
            {
                var ringtoneManager = new RingtoneManager(context);
                ringtoneManager.SetType(RingtoneType.Notification);
                var notificationTones = ringtoneManager.Cursor;
                int count = notificationTones.Count;
                // The loop does not stop at a match, so if several tones share the title, the last
                // one is kept.
                for (int i = 0; i < count; i++)
                {
                    Ringtone tone = ringtoneManager.GetRingtone(i);
                    if (tone != null)
                    {
                        string title = tone.GetTitle(context);
                        if (title == RINGTONE_TITLE)
                        {
                            _ringtone = tone;
                        }
                    }
                }

                // The default tone is used only when no tone with the title was found.
                if (_ringtone == null)
                {
                    Android.Net.Uri notification = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
                    _ringtone = RingtoneManager.GetRingtone(context, notification);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Play()
        {
            try
            {
                // If Initialize set no tone, this call throws and the catch turns that into no
                // sound.
                _ringtone.Play();
            }
            catch (Exception)
            {
            }
        }
    }
}
