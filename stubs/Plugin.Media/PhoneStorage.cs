// Stand-in for the phone's storage as Plugin.Media and Stormlion.ImageCropper see it: the folder
// named by env TORRITEC_PHONE_DIR (default "phone-data"), read each time it is needed.
using System;
using System.IO;

namespace Plugin.Media
{
    internal static class PhoneStorage
    {
        public static string Root
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("TORRITEC_PHONE_DIR");
                return Path.GetFullPath(string.IsNullOrEmpty(dir) ? "phone-data" : dir);
            }
        }

        /// <summary>Pictures/ (Android's DirectoryPictures).</summary>
        public static string Pictures => Path.Combine(Root, "Pictures");

        /// <summary>DCIM/ (the camera's folder).</summary>
        public static string Dcim => Path.Combine(Root, "DCIM");

        /// <summary>cache/ (the app's private cache).</summary>
        public static string Cache => Path.Combine(Root, "cache");
    }
}
