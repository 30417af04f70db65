// Stand-in for Android.App.NotificationManager, Notification, NotificationChannel, PendingIntent and
// their enums (Mono.Android): a posted notification is shown on the stand-in phone as
// `[notification] title: message` and stays in the shade, where a tap (Tap) sends its content intent.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance
    {
        Default = 3
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x08000000
    }

    public class Notification : Java.Lang.Object
    {
        internal string ChannelId { get; set; }
        internal string Title { get; set; }
        internal string Text { get; set; }
        internal PendingIntent ContentIntent { get; set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, Java.Lang.ICharSequence name, NotificationImportance importance)
        {
            Id = id;
        }

        internal string Id { get; }
        public string Description { get; set; }
    }

    public class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent)
        {
            Intent = intent;
        }

        internal Intent Intent { get; }

        // As Android does for the app: the activity is started with the intent it was made with.
        internal void Send() => Application.Context.StartActivity(Intent);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return new PendingIntent(intent);
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        // The shade: the shown notifications by id, in the order they were first posted.
        readonly List<KeyValuePair<int, Notification>> shade = new List<KeyValuePair<int, Notification>>();

        internal static NotificationManager Instance { get; } = new NotificationManager();

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            channels[channel.Id] = channel;
        }

        // As on Android 8 and later, a notification whose channel was not created is not shown.
        public void Notify(int id, Notification notification)
        {
            if (!channels.ContainsKey(notification.ChannelId))
                return;
            Phone.Show("[notification]", notification.Title + ": " + notification.Text);
            int shown = shade.FindIndex(p => p.Key == id);
            if (shown >= 0)
                shade[shown] = new KeyValuePair<int, Notification>(id, notification);
            else
                shade.Add(new KeyValuePair<int, Notification>(id, notification));
        }

        // The user taps notification `number` (1-based, in the shade's order): its content intent is sent.
        // False when the shade has no such notification.
        public static bool Tap(int number)
        {
            if (number < 1 || number > Instance.shade.Count)
                return false;
            Instance.shade[number - 1].Value.ContentIntent?.Send();
            return true;
        }
    }
}
