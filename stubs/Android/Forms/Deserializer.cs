// Stand-in for Xamarin.Forms.Platform.Android's Deserializer: Application.Properties kept in
// <phone dir>/properties.json (a JSON object; strings, booleans and numbers come back as string, bool,
// int when they fit, else long or double).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.Dependency(typeof(Xamarin.Forms.Platform.Android.Deserializer))]

namespace Xamarin.Forms.Platform.Android
{
    internal class Deserializer : IDeserializer
    {
        static string FilePath => Path.Combine(global::Android.Phone.Dir, "properties.json");

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            return Task.Run<IDictionary<string, object>>(() =>
            {
                if (!File.Exists(FilePath))
                    return null;
                var properties = new Dictionary<string, object>();
                using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                    foreach (var p in doc.RootElement.EnumerateObject())
                        properties[p.Name] = ToValue(p.Value);
                return properties;
            });
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            var copy = new Dictionary<string, object>(properties);
            return Task.Run(() =>
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, JsonSerializer.Serialize(copy, new JsonSerializerOptions { WriteIndented = true }));
            });
        }

        static object ToValue(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                case JsonValueKind.Null: return null;
                case JsonValueKind.Number:
                    // A whole number comes back as int when it fits, even if it was stored as a
                    // long or a double (2.0 is written as 2 and read back as int 2), unlike
                    // Xamarin.Forms, whose serializer gives back the stored type.
                    if (e.TryGetInt32(out int i)) return i;
                    if (e.TryGetInt64(out long l)) return l;
                    return e.GetDouble();
                default: return e.GetRawText();
            }
        }
    }
}
