// Stand-in for Android.Content.Res.Resources (Mono.Android): resource ids by name. The app's ids are the
// constants of its generated Resource class; framework ids ("android:id/...") are given out per name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        static readonly Dictionary<string, int> framework = new Dictionary<string, int>();

        internal static Resources App { get; } = new Resources();

        // Pixels per dp of the stand-in phone's screen.
        internal float Density => 2.75f;

        // name is "[package:]type/entry", or an entry with defType and defPackage; 0 when there is none.
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            string package = defPackage, type = defType, entry = name;
            int colon = entry.IndexOf(':');
            if (colon >= 0)
            {
                package = entry.Substring(0, colon);
                entry = entry.Substring(colon + 1);
            }
            int slash = entry.IndexOf('/');
            if (slash >= 0)
            {
                type = entry.Substring(0, slash);
                entry = entry.Substring(slash + 1);
            }
            if (package == "android")
                return FrameworkId(type + "/" + entry);
            var field = Android.App.Application.ResourceClass?.GetNestedType(UpperFirst(type))?.GetField(entry, BindingFlags.Public | BindingFlags.Static);
            return field != null ? (int)field.GetValue(null) : 0;
        }

        internal static int FrameworkId(string typeAndEntry)
        {
            lock (framework)
            {
                if (!framework.TryGetValue(typeAndEntry, out int id))
                    framework[typeAndEntry] = id = 0x01020000 + framework.Count;
                return id;
            }
        }

        static string UpperFirst(string s) => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
    }
}
