// Stand-in for Android.App.Application (Mono.Android): the app's process-wide context. Its package name
// is the one in the app's AndroidManifest.xml (copied beside the app), and its resources are those of the
// app's generated Resource class.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Android.App
{
    public class Application : Android.Content.ContextWrapper
    {
        static Application context;
        static string package;

        public static Android.Content.Context Context => context ??= new Application();

        // The assembly of the app's activities (set when the first is started).
        internal static Assembly AppAssembly { get; set; }

        internal static Type ResourceClass => AppAssembly?.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedTypes().Length > 0);

        internal static string Package
        {
            get
            {
                if (package == null)
                {
                    var manifest = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
                    package = File.Exists(manifest) ? (string)XDocument.Load(manifest).Root.Attribute("package") : null;
                    package ??= AppAssembly?.GetName().Name.ToLowerInvariant();
                }
                return package;
            }
        }
    }
}
