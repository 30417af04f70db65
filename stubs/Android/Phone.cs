// Stand-in phone's own parts (no Android counterpart): its storage folder and its screen for what the
// app shows or hands to other apps, one console line each.
using System;

namespace Android
{
    internal static class Phone
    {
        // Read each time: tests change it per test.
        internal static string Dir => System.IO.Path.GetFullPath(Environment.GetEnvironmentVariable("TORRITEC_PHONE_DIR") is string d && d.Length > 0 ? d : "phone-data");

        internal static void Show(string prefix, string text)
        {
            Console.WriteLine(prefix + " " + (text ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
        }
    }
}
