// Stand-in for Android.Net.Uri (Mono.Android): a parsed URI string; one made for a file (file:// or a
// FileProvider content://) also knows the file's path on the stand-in phone.
namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string text;

        internal Uri(string text, string filePath = null)
        {
            this.text = text;
            FilePath = filePath;
        }

        internal string FilePath { get; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri, file.AbsolutePath);

        public override string ToString() => text;
    }
}
