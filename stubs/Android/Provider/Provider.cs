// Stand-in for Android.Provider (Mono.Android): the settings screen action and the media store's image
// table; the stand-in phone's gallery index is the set of image paths the media scanner was asked to add.
using System.Collections.Generic;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");

                // "_data" of each row: the file's absolute path.
                internal static readonly HashSet<string> Rows = new HashSet<string>();
            }
        }
    }
}
