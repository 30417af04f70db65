using System;
using System.Collections.Generic;

namespace TorriTec
{
    /// <summary>
    /// Saves media into the phone's Pictures/folder and prepares pictures for sharing
    /// (DependencyService).
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// Raised once every non-blank URL of a DownloadFile call has finished.
        /// </summary>
        event EventHandler<DownloadEventArgs> OnFileDownloaded;

        /// <summary>
        /// One list per product, its main picture first. SettingsList[0] is the share background
        /// (a .jpg name beside the pictures on the server, or a keyword such as SELFA/ROTATEA);
        /// mode 5 also builds a group picture Group_*.jpg in the folder.
        /// </summary>
        void DownloadFile(List<List<string>> urlsList, string folder, string newfilename, int mode, string[] SettingsList);

        /// <summary>
        /// Writes sourceFile centred on a maxWidth × maxHeight JPEG at targetFile over bgimage (a
        /// picture path, or SELFA/ROTATEA).
        /// </summary>
        void ResizeSquare(string sourceFile, string targetFile, int maxWidth, int maxHeight, string bgimage);

        void OpenApk(string filepath);
    }
}
