// Stand-in for Xamarin.Essentials: how the stand-in phone shows what the app hands to it (one console line each).
using System;

namespace Xamarin.Essentials
{
    static class Phone
    {
        internal static void Show(string prefix, string text)
        {
            Console.WriteLine(prefix + " " + (text ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
        }
    }
}
