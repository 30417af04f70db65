using AndroidX.Core.Content;
using Xamarin.Essentials;

namespace TorriTec.Droid
{
    public static class MyPlatform
    {
        /// <summary>
        /// A content URI other apps may read, through the app's FileProvider (xml/file_paths); a plain
        /// file:// URI would throw FileUriExposedException when handed out.
        /// </summary>
        public static Android.Net.Uri GetShareableFileUri(string filename)
        {
            return FileProvider.GetUriForFile(Platform.AppContext, Platform.AppContext.PackageName + ".fileProvider", new Java.IO.File(filename));
        }
    }
}
