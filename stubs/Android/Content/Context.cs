// Stand-in for Android.Content.Context and ContextWrapper (Mono.Android): the app's access to the system.
// What it hands to the system is shown on the stand-in phone: StartActivity prints `[activity] ...`
// (a chooser of a share intent `[share] ...`) and starts the app's own activities, SendBroadcast prints
// `[activity] broadcast ...`, StartService starts the app's service on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        static readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();
        static int startId;

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.App;

        public virtual string PackageName => Application.Package;

        public virtual Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

        public virtual ContentResolver ContentResolver { get; } = new ContentResolver();

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            return name == NotificationService ? NotificationManager.Instance : null;
        }

        public virtual void StartActivity(Intent intent)
        {
            var target = intent.Action == Intent.ActionChooser ? intent.Target : intent;
            if (target.Action == Intent.ActionSend || target.Action == Intent.ActionSendMultiple)
            {
                var files = target.Streams.Select(u => u.FilePath ?? u.ToString());
                Phone.Show("[share]", Join(new[] { target.Action, target.Type, target.Package, target.GetStringExtra(Intent.ExtraText) }.Concat(files)));
                return;
            }
            Phone.Show("[activity]", Describe(intent));
            if (intent.Component != null && typeof(Activity).IsAssignableFrom(intent.Component))
                Activity.Start(intent.Component, intent);
        }

        public virtual void SendBroadcast(Intent intent)
        {
            Phone.Show("[activity]", "broadcast " + Describe(intent));
            if (intent.Action == Intent.ActionMediaScannerScanFile && intent.Data?.FilePath != null)
                Android.Provider.MediaStore.Images.Media.Rows.Add(intent.Data.FilePath);
        }

        // As on Android: the service is made once; each start calls its OnStartCommand on the main thread.
        public virtual void StartService(Intent intent)
        {
            var type = intent.Component;
            if (!services.TryGetValue(type, out var service))
                services[type] = service = (Service)Activator.CreateInstance(type);
            int id = ++startId;
            Android.OS.Looper.MainLooper.Post(() => service.OnStartCommand(intent, 0, id));
        }

        static string Describe(Intent intent)
        {
            var extras = intent.Extras.Select(e => e.Key + "=" + e.Value);
            var target = intent.Target != null ? new[] { Describe(intent.Target) } : new string[0];
            return Join(new[] { intent.Action, intent.Type, intent.Package, intent.Data?.ToString(), intent.Component?.FullName }.Concat(extras).Concat(target));
        }

        static string Join(IEnumerable<string> parts) => string.Join(" ", parts.Where(p => !string.IsNullOrEmpty(p)));
    }

    public class ContextWrapper : Context
    {
    }

    public class ContentResolver : Java.Lang.Object
    {
        // Deletes the media store rows matched by "_data=?" (a file's path); returns how many.
        public int Delete(Android.Net.Uri url, string where, string[] selectionArgs)
        {
            if (url.ToString() != Android.Provider.MediaStore.Images.Media.ExternalContentUri.ToString() || where != "_data=?")
                return 0;
            return Android.Provider.MediaStore.Images.Media.Rows.Remove(selectionArgs[0]) ? 1 : 0;
        }
    }
}
