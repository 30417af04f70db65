/*
 * Runs as a started Android service that asks the server, through RestClient's checkupgrade call,
 * whether a newer app version or pinned messages exist, and raises local notifications for them.
 * Each timer tick posts the async check to the main thread, then calls DoWork again to arm the
 * next timer with the delay in mTimerSeconds. Preferences keep the last announced version and the
 * last shown message ID, so nothing is notified twice across ticks or restarts.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using Plugin.Media.Abstractions;
using TorriTec.Models;
using TorriTec.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TorriTec.Droid
{
    [Service]
    public class MyService : Service
    {
        /// <summary>
        /// Delay before the next check, in seconds: a minute for the first, then two hours.
        /// </summary>
        private int mTimerSeconds = 60;

        /// <summary>
        /// Binding is not supported; the service is only started.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            DoWork();
            // Sticky asks Android to recreate the service after it is killed, which calls
            // OnStartCommand and so DoWork again.
            return StartCommandResult.Sticky;
        }

        public void DoWork()
        {
            Xamarin.Forms.Device.StartTimer(System.TimeSpan.FromSeconds(mTimerSeconds), () => {
                mTimerSeconds = 7200;
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                {

                    RestClient rcs = new RestClient();
                    int thisversion = (int)Xamarin.Forms.Application.Current.Resources["Version"];
                    var getItems = await rcs.ClientPostAsync<VersionInfo, VersionResponse>("checkupgrade", new VersionInfo { Version = thisversion });
                    // A null or unsuccessful response ends only this check; the next timer is
                    // armed anyway.
                    if (getItems == null) return;
                    if (!getItems.Status) return;

                    if (thisversion < getItems.LastVersion)
                    {
                        // NLastVersion holds the highest version already announced, so each
                        // release is notified once; 0 means none yet.
                        int myLastVersion = Preferences.Get("NLastVersion", 0);
                        if (getItems.LastVersion > myLastVersion)
                        {
                            var notificationManager = Xamarin.Forms.DependencyService.Get<INotificationManager>();
                            notificationManager.SendNotification("بروز رسانی نرم افزار", "آخرین نسخه " + getItems.LastVersionTitle + " از برنامه برای نصب آماده است\nلطفاً نسخه جدید را برای استفاده بهینه و برطرف شدن خطاهای احتمالی دانلود و نصب نمائید");
                            Preferences.Set("NLastVersion", getItems.LastVersion);
                        }
                    }

                    if (getItems.PNotf != null)
                    {
                        foreach (PinnedNotification pitm in getItems.PNotf)
                        {
                            // This is read for each item, so the ID stored by one item raises the
                            // bar for the next: with 3 stored, items 5 then 4 notify only 5, while
                            // items 4 then 5 notify both.
                            string myPNotfID = Preferences.Get("NotfID", "0");
                            if (System.Convert.ToInt32(pitm.ID) > System.Convert.ToInt32(myPNotfID))
                            {
                                var notificationManager = Xamarin.Forms.DependencyService.Get<INotificationManager>();
                                notificationManager.SendNotification(pitm.Title, pitm.Message);
                                Preferences.Set("NotfID", pitm.ID);
                            }
                        }
                    }

                });

                // The timer keeps the interval it started with, so the next check gets a new one
                // with the delay now in mTimerSeconds.
                DoWork();
                // Returning false stops this timer.
                return false;
            });
        }
    }
}
