// Stand-in for Android.App.Activity (Mono.Android): a screen of the app. Start creates one as Android
// does when it is launched: the intent is set, then OnCreate(null), OnStart() and OnResume() run on the
// calling (main) thread. Finish pauses, stops and destroys it; so does the back key unless handled.
using System;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public class Activity : ContextWrapper
    {
        public Intent Intent { get; set; }

        public bool IsFinishing { get; private set; }

        // The activity in front (the last one started and not finished).
        internal static Activity Current { get; private set; }

        public static TActivity Start<TActivity>(Intent intent) where TActivity : Activity, new()
        {
            return (TActivity)Start(typeof(TActivity), intent);
        }

        internal static Activity Start(Type type, Intent intent)
        {
            Application.AppAssembly ??= type.Assembly;
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            Current = activity;
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnResume();
            return activity;
        }

        public void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            OnPause();
            OnStop();
            OnDestroy();
            if (Current == this)
                Current = null;
        }

        // The back key: on Android it finishes the activity unless something handles it first.
        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
