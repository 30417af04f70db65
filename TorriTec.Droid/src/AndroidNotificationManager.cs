/*
 * Shows local notifications and passes received notification data to shared code as an event. The
 * constructor calls Initialize, which creates the notification channel and stores the instance in
 * the static Instance only when no instance is stored yet. SendNotification creates the channel if
 * this instance has not done so, then Show builds a notification. Tapping that notification opens
 * MainActivity, with the title and message passed as intent extras. ReceiveNotification raises
 * NotificationReceived with the same two values.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;
using TorriTec.Droid;
using System;
using Xamarin.Forms;
using AndroidApp = Android.App.Application;
using AndroidApplicationContext = Android.App.Application;
using AndroidX.Core.Content;
using Android.OS;
using AndroidX.Core.Content.PM;
using Xamarin.Essentials;
using AndroidX.Core.Graphics.Drawable;
using Javax.Net;

[assembly: Dependency(typeof(AndroidNotificationManager))]
namespace TorriTec.Droid
{
    public class AndroidNotificationManager : INotificationManager
    {
        /// <summary>
        /// The same channel id is used when the channel is created and when each notification is
        /// built, so the two must match.
        /// </summary>
        const string channelId = "default";
        const string channelName = "Default";
        const string channelDescription = "The default channel for notifications.";

        public const string TitleKey = "title";
        public const string MessageKey = "message";

        bool channelInitialized = false;
        /// <summary>
        /// Each notification gets the next messageId, so Notify adds a new notification instead of
        /// replacing the previous one. pendingIntentId does the same for pending intents.
        /// </summary>
        int messageId = 0;
        int pendingIntentId = 0;

        NotificationManager manager;

        public event EventHandler NotificationReceived;

        public static AndroidNotificationManager Instance { get; private set; }

        public AndroidNotificationManager()
        {
            Initialize();
        }

        public void Initialize()
        {
            if (Instance == null)
            {
                CreateNotificationChannel();
                Instance = this;
            }
        }

        public void SendNotification(string title, string message)
        {
            if (!channelInitialized)
            {
                CreateNotificationChannel();
            }

            Show(title, message);
        }

        public void ReceiveNotification(string title, string message)
        {
            var args = new NotificationEventArgs()
            {
                Title = title,
                Message = message,
            };
            // The sender passed is null, not this instance.
            NotificationReceived?.Invoke(null, args);
        }

        public void Show(string title, string message)
        {
            Intent intent = new Intent(AndroidApp.Context, typeof(MainActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);

            // Each notification gets a distinct request code, which keeps its pending intent apart
            // from the others. Intents for the same activity that differ only in extras would
            // otherwise share one PendingIntent, and UpdateCurrent would overwrite the extras of
            // earlier notifications.
            PendingIntent pendingIntent = PendingIntent.GetActivity(AndroidApp.Context, pendingIntentId++, intent, PendingIntentFlags.UpdateCurrent);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(AndroidApp.Context, channelId)
                .SetContentIntent(pendingIntent)
                .SetContentTitle(title)
                .SetContentText(message)
                .SetLargeIcon(BitmapFactory.DecodeResource(AndroidApp.Context.Resources, Resource.Mipmap.icon))
                .SetSmallIcon(Resource.Drawable.notification_icon_background)
                .SetStyle(new NotificationCompat.BigTextStyle())
                .SetDefaults((int)NotificationDefaults.Sound | (int)NotificationDefaults.Vibrate);

            Notification notification = builder.Build();
            manager.Notify(messageId++, notification);
        }

        void CreateNotificationChannel()
        {
            // Show uses the manager fetched here, so this method must have run on the instance
            // before Show is called.
            manager = (NotificationManager)AndroidApp.Context.GetSystemService(AndroidApp.NotificationService);

            // Notification channels exist only from Android 8.0 (API 26). On older versions only
            // the manager is fetched, and the builder's channel id has no effect.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                var channelNameJava = new Java.Lang.String(channelName);
                var channel = new NotificationChannel(channelId, channelNameJava, NotificationImportance.Default)
                {
                    Description = channelDescription
                };
                manager.CreateNotificationChannel(channel);
            }

            channelInitialized = true;
        }
    }
}
