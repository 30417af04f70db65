// Stand-in for Xamarin.Essentials: ShareFileRequest and ShareFile, a file handed to another app with a title.
namespace Xamarin.Essentials
{
    public class ShareFileRequest
    {
        public string Title { get; set; }

        public ShareFile File { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }
}
