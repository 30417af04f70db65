// Stand-in for Android.Content.Intent and ActivityFlags (Mono.Android): what the app asks the system to
// do: action, type, package, data, the component class, flags, categories and extras.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x00000001,
        NoHistory = 0x40000000,
        ExcludeFromRecents = 0x00800000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        const string ExtraIntent = "android.intent.extra.INTENT";

        readonly List<KeyValuePair<string, object>> extras = new List<KeyValuePair<string, object>>();
        readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// On Android, Intent(Context, Class) sets only the component and leaves the package null;
        /// this stub also sets Package to the context's package name.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Package = packageContext.PackageName;
            Component = type;
        }

        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public string Package { get; private set; }
        public ActivityFlags Flags { get; private set; }
        internal Type Component { get; }

        // The intent a chooser offers.
        internal Intent Target => GetExtra(ExtraIntent) as Intent;

        internal IEnumerable<KeyValuePair<string, string>> Extras => extras.Where(e => e.Key != ExtraIntent)
            .Select(e => new KeyValuePair<string, string>(e.Key, e.Value is IEnumerable<IParcelable> list ? string.Join(",", list) : e.Value?.ToString()));

        // The files of EXTRA_STREAM, one or a list.
        internal IEnumerable<Android.Net.Uri> Streams
        {
            get
            {
                var value = GetExtra(ExtraStream);
                if (value is Android.Net.Uri one)
                    return new[] { one };
                return (value as IEnumerable<IParcelable>)?.OfType<Android.Net.Uri>() ?? Enumerable.Empty<Android.Net.Uri>();
            }
        }

        internal string GetStringExtra(string name) => GetExtra(name) as string;

        object GetExtra(string name) => extras.LastOrDefault(e => e.Key == name).Value;

        Intent Put(string name, object value)
        {
            extras.RemoveAll(e => e.Key == name);
            extras.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, new List<IParcelable>(value));

        /// <summary>
        /// This stub keeps Data when the type is set, and SetData keeps Type; on Android, setType
        /// and setData each clear the other.
        /// </summary>
        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetPackage(string packageName)
        {
            Package = packageName;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>
        /// This list keeps a repeated category twice, while Android holds categories in a set and
        /// keeps only one.
        /// </summary>
        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser).Put(ExtraIntent, target);
            return string.IsNullOrEmpty(title) ? chooser : chooser.Put(ExtraTitle, title);
        }
    }
}
