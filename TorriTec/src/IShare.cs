using Xamarin.Essentials;

namespace TorriTec
{
    /// <summary>
    /// Hands saved files and a caption to other apps (DependencyService).
    /// </summary>
    public interface IShare
    {
        /// <summary>
        /// Any app, chosen by the user.
        /// </summary>
        void ShareToAll(ShareFileRequest[] multirequest, string ShareText);

        /// <summary>
        /// Opens Instagram; the files are left in the gallery for the user to pick.
        /// </summary>
        void Instagram(ShareFileRequest[] multirequest, string ShareText);

        /// <summary>
        /// All files to Instagram at once (post or story, chosen there).
        /// </summary>
        void InstagramMultiple(ShareFileRequest[] multirequest, string ShareText);

        /// <summary>
        /// The first file with the caption to Telegram.
        /// </summary>
        void TelegramMultiple(ShareFileRequest[] multirequest, string ShareText);
    }
}
