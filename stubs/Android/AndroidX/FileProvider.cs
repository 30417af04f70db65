// Stand-in for AndroidX.Core.Content.FileProvider (AndroidX.Core): a content:// URI another app can be
// given for a file of this app; on the stand-in phone the URI keeps the file's path.
using Android.Content;

namespace AndroidX.Core.Content
{
    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return new Android.Net.Uri("content://" + authority + new System.Uri(file.AbsolutePath).AbsolutePath, file.AbsolutePath);
        }
    }
}
