// Stand-in for Xamarin.Essentials: Preferences, the app's typed key/value settings, kept in
// <phone dir>/preferences.json (env TORRITEC_PHONE_DIR, default "phone-data", read at each use).
// As on a phone, a key keeps the type it was set with: reading it as another type throws.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object gate = new object();

        public static string Get(string key, string defaultValue) => Read(key, defaultValue, JTokenType.String);

        public static bool Get(string key, bool defaultValue) => Read(key, defaultValue, JTokenType.Boolean);

        public static int Get(string key, int defaultValue) => Read(key, defaultValue, JTokenType.Integer);

        // A null value removes the key.
        public static void Set(string key, string value) => Write(key, value == null ? null : new JValue(value));

        public static void Set(string key, bool value) => Write(key, new JValue(value));

        public static void Set(string key, int value) => Write(key, new JValue(value));

        static T Read<T>(string key, T defaultValue, JTokenType type)
        {
            lock (gate)
            {
                var value = Load()[key];
                if (value == null)
                    return defaultValue;
                if (value.Type != type)
                    throw new InvalidCastException("Preference '" + key + "' was set as " + value.Type + ", read as " + type + ".");
                return value.ToObject<T>();
            }
        }

        static void Write(string key, JToken value)
        {
            lock (gate)
            {
                var all = Load();
                if (value == null)
                    all.Remove(key);
                else
                    all[key] = value;
                Directory.CreateDirectory(Dir());
                File.WriteAllText(FilePath(), all.ToString());
            }
        }

        // Strings stay strings (no date parsing).
        static JObject Load()
        {
            if (!File.Exists(FilePath()))
                return new JObject();
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(FilePath()))) { DateParseHandling = DateParseHandling.None })
                return JObject.Load(reader);
        }

        static string Dir() => Environment.GetEnvironmentVariable("TORRITEC_PHONE_DIR") is string d && d != "" ? d : "phone-data";

        static string FilePath() => Path.Combine(Dir(), "preferences.json");
    }
}
