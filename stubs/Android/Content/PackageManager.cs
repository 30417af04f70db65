// Stand-in for Android.Content.PM.PackageManager (Mono.Android): the installed apps of the stand-in
// phone, which has only this app.
namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        // Null, as on Android, for a package that is not installed.
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != Android.App.Application.Package)
                return null;
            return new Intent(Intent.ActionMain).SetPackage(packageName);
        }
    }
}
