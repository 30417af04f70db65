/*
 * Holds the current activity through a weak reference, so it is not kept alive; Context falls back
 * to the application context when no activity is set or it has been collected.
 */
using Android.Content;
using Android.App;
using Java.Lang;

namespace TorriTec.Droid
{
    class ActivityLifecycleContextListener : Object
    {
        readonly System.WeakReference<Activity> currentActivity = new System.WeakReference<Activity>(null);
        internal Context Context => Activity ?? Application.Context;

        internal Activity Activity
        {
            get => currentActivity.TryGetTarget(out var activity) ? activity : null;
            set => currentActivity.SetTarget(value);
        }
    }
}
