// Stand-in for Plugin.Media.Abstractions (Xam.Plugin.Media): the media service contract, the
// picked or taken file, and the camera's save options, as far as TorriTec calls them.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        /// <summary>The picture the user picks from the gallery; null when there is none.</summary>
        Task<MediaFile> PickPhotoAsync();

        /// <summary>Takes a photo and saves it as a JPEG under DCIM/Directory/Name.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        /// <summary>Full path of the picture file.</summary>
        public string Path { get; }
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>Folder under DCIM; none = DCIM itself.</summary>
        public string Directory { get; set; }

        /// <summary>File name; none = IMG_yyyyMMdd_HHmmss.jpg.</summary>
        public string Name { get; set; }
    }
}
