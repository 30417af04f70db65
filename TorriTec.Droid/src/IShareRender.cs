/*
 * Implements IShare on Android by building send intents for the shared files and starting them
 * through the Xamarin.Essentials application context. The public methods pick a helper by target:
 * ShareToAll passes no package, so any app can receive, while the other entry points pass a fixed
 * package name. File paths go through MyPlatform.GetShareableFileUri and the resulting URIs travel
 * in EXTRA_STREAM, with only the first request's title used. The sharing helpers catch all
 * exceptions, so a failed share shows nothing and returns no error to the caller.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Media;
using AndroidX.Core.Content;
using TorriTec.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(IShareRender))]
namespace TorriTec.Droid
{
    public class IShareRender : IShare
    {

        public void ShareToAll(ShareFileRequest[] multirequest, String ShareText)
        {
            // One request goes out as ACTION_SEND with a single stream; any other count, including
            // zero, goes to ShareToMultiple, where an empty array throws on reading the first
            // title and the catch ends the share with nothing shown.
            if (multirequest.Length == 1)
            {
                // The empty package leaves the intent unrestricted, so the chooser lists the apps
                // that accept it.
                ShareToSingle(multirequest[0], "", ShareText);
            }
            else
            {
                ShareToMultiple(multirequest, "", ShareText);
            }
        }
        public void Instagram(ShareFileRequest[] multirequest, String ShareText)
        {
            // ShareToInstagram uses only the package: it opens the app or its store page, without
            // attaching the files or the text.
            ShareToInstagram(multirequest, "com.instagram.android", ShareText);
        }

        public void InstagramMultiple(ShareFileRequest[] multirequest, String ShareText)
        {
            ShareToInstagramMultiple(multirequest, "com.instagram.android", ShareText);
        }

        public void TelegramMultiple(ShareFileRequest[] multirequest, String ShareText)
        {
            ShareToTelegram(multirequest, "org.telegram.messenger", ShareText);
        }

        public void AnimateMultiple(ShareFileRequest[] multirequest, String ShareText)
        {
            ShareToAnimateMultiple(multirequest, "com.instagram.android", ShareText);
        }


        /// <summary>
        /// Opens the system App info screen for this app's own package; NewTask allows the start
        /// from a non-activity context, and NoHistory with ExcludeFromRecents keep the settings
        /// screen out of the back stack and the recents list.
        /// </summary>
        public void OpenAppSettings()
        {
            try
            {
                var settingsIntent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                settingsIntent.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
                settingsIntent.AddFlags(ActivityFlags.NewTask);
                settingsIntent.AddFlags(ActivityFlags.NoHistory);
                settingsIntent.AddFlags(ActivityFlags.ExcludeFromRecents);
                Platform.AppContext.StartActivity(settingsIntent);
            }
            catch
            {
                //Fail silently    
            }
        }


        void ShareToSingle(ShareFileRequest request, String Package, String ShareText)
        {
            try
            {
                Intent sharingIntent = new Intent(Android.Content.Intent.ActionSend);
                sharingIntent.SetType("*/*");
                sharingIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

                if (string.IsNullOrWhiteSpace(Package) == false)
                {
                    sharingIntent.SetPackage(Package);
                }

                if (!string.IsNullOrWhiteSpace(ShareText))
                {
                    sharingIntent.PutExtra(Android.Content.Intent.ExtraText, ShareText);
                }

                var uri = MyPlatform.GetShareableFileUri(request.File.FullPath);
                sharingIntent.PutExtra(Intent.ExtraStream, uri);
                if (!string.IsNullOrWhiteSpace(request.Title))
                    sharingIntent.PutExtra(Intent.ExtraTitle, request.Title);
                // A missing title becomes an empty chooser title, and a blank one also skips
                // EXTRA_TITLE above.
                var chooserIntent = Intent.CreateChooser(sharingIntent, request.Title ?? string.Empty);

                // SetFlags replaces the chooser's flags; NewTask is required because the start
                // comes from the application context, not an activity.
                var flags = ActivityFlags.ClearTop | ActivityFlags.NewTask;
                chooserIntent.SetFlags(flags);

                Platform.AppContext.StartActivity(chooserIntent);
            }
            catch
            {
                //Fail silently    
            }
        }

        /// <summary>
        /// Works like ShareToSingle but with ACTION_SEND_MULTIPLE, putting every URI into
        /// EXTRA_STREAM in array order; the title comes from the first request only.
        /// </summary>
        void ShareToMultiple(ShareFileRequest[] multirequest, String Package, String ShareText)
        {
            try
            {
                Intent sharingIntent = new Intent(Android.Content.Intent.ActionSendMultiple);
                sharingIntent.SetType("*/*");
                sharingIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

                if (string.IsNullOrWhiteSpace(Package) == false)
                {
                    sharingIntent.SetPackage(Package);
                }

                if (!string.IsNullOrWhiteSpace(ShareText))
                {
                    sharingIntent.PutExtra(Android.Content.Intent.ExtraText, ShareText);
                }

                // PutParcelableArrayListExtra takes a list of IParcelable, and each Android URI is
                // parcelable.
                var ListUri = new Android.Runtime.JavaList<Android.OS.IParcelable>();

                foreach (ShareFileRequest multi in multirequest)
                {
                    ListUri.Add(MyPlatform.GetShareableFileUri(multi.File.FullPath));
                }
                sharingIntent.PutParcelableArrayListExtra(Intent.ExtraStream, ListUri);
                if (!string.IsNullOrWhiteSpace(multirequest[0].Title))
                    sharingIntent.PutExtra(Intent.ExtraTitle, multirequest[0].Title);
                var chooserIntent = Intent.CreateChooser(sharingIntent, multirequest[0].Title ?? string.Empty);

                var flags = ActivityFlags.ClearTop | ActivityFlags.NewTask;
                chooserIntent.SetFlags(flags);

                Platform.AppContext.StartActivity(chooserIntent);
            }
            catch
            {
                //Fail silently    
            }
        }

        void ShareToInstagram(ShareFileRequest[] multirequest, String Package, String ShareText)
        {
            try
            {
                Intent launchIntent = Android.App.Application.Context.PackageManager.GetLaunchIntentForPackage(Package);
                if (launchIntent != null)
                {
                    launchIntent.AddFlags(ActivityFlags.NewTask);
                    Platform.AppContext.StartActivity(launchIntent);
                }
                else
                {
                    launchIntent = new Intent(Intent.ActionView);
                    launchIntent.AddFlags(ActivityFlags.NewTask);
                    launchIntent.SetData(Android.Net.Uri.Parse("market://details?id=" + Package));
                    Platform.AppContext.StartActivity(launchIntent);
                }
            }
            catch
            {
                try
                {
                    Intent sharingIntent = new Intent(Android.Content.Intent.ActionView);
                    sharingIntent.SetPackage(Package);
                    var flags = ActivityFlags.ClearTop | ActivityFlags.NewTask;
                    sharingIntent.SetFlags(flags);
                    Platform.AppContext.StartActivity(sharingIntent);
                }
                catch
                {
                    //Fail silently    
                }
            }
        }

        /// <summary>
        /// Same as ShareToMultiple, except SetPackage limits the chooser to the Instagram package.
        /// </summary>
        void ShareToInstagramMultiple(ShareFileRequest[] multirequest, String Package, String ShareText)
        {
            try
            {
                Intent sharingIntent = new Intent(Android.Content.Intent.ActionSendMultiple);
                sharingIntent.SetType("*/*");
                sharingIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                sharingIntent.SetPackage(Package);

                if (!string.IsNullOrWhiteSpace(ShareText))
                {
                    sharingIntent.PutExtra(Android.Content.Intent.ExtraText, ShareText);
                }

                var ListUri = new Android.Runtime.JavaList<Android.OS.IParcelable>();

                foreach (ShareFileRequest multi in multirequest)
                {
                    ListUri.Add(MyPlatform.GetShareableFileUri(multi.File.FullPath));
                }

                sharingIntent.PutParcelableArrayListExtra(Intent.ExtraStream, ListUri);
                if (!string.IsNullOrWhiteSpace(multirequest[0].Title))
                    sharingIntent.PutExtra(Intent.ExtraTitle, multirequest[0].Title);
                var chooserIntent = Intent.CreateChooser(sharingIntent, multirequest[0].Title ?? string.Empty);

                var flags = ActivityFlags.ClearTop | ActivityFlags.NewTask;
                chooserIntent.SetFlags(flags);

                Platform.AppContext.StartActivity(chooserIntent);
            }
            catch
            {
                //Fail silently    
            }
        }

        /// <summary>
        /// Sends only the first request's file, as ACTION_SEND to the Telegram package; any further
        /// requests are ignored.
        /// </summary>
        void ShareToTelegram(ShareFileRequest[] multirequest, String Package, String ShareText)
        {
            try
            {
                Intent sharingIntent = new Intent(Android.Content.Intent.ActionSend);
                sharingIntent.SetType("*/*");
                sharingIntent.SetFlags(ActivityFlags.GrantReadUriPermission);
                sharingIntent.SetPackage(Package);
                if (!string.IsNullOrWhiteSpace(ShareText))
                {
                    // The text is cut to at most 1024 characters: 1500 characters keep the first
                    // 1024, while 300 pass whole.
                    sharingIntent.PutExtra(Android.Content.Intent.ExtraText, ShareText.Substring(0, Math.Min(1024, ShareText.Length)));
                }

                var uri = MyPlatform.GetShareableFileUri(multirequest[0].File.FullPath);
                sharingIntent.PutExtra(Intent.ExtraStream, uri);
                if (!string.IsNullOrWhiteSpace(multirequest[0].Title))
                    sharingIntent.PutExtra(Intent.ExtraTitle, multirequest[0].Title);
                var chooserIntent = Intent.CreateChooser(sharingIntent, multirequest[0].Title ?? string.Empty);

                var flags = ActivityFlags.ClearTop | ActivityFlags.NewTask;
                chooserIntent.SetFlags(flags);

                Platform.AppContext.StartActivity(chooserIntent);
            }
            catch
            {
                //Fail silently    
            }
        }

        void ShareToAnimateMultiple(ShareFileRequest[] multirequest, String Package, String ShareText)
        {
        }

    }

}
