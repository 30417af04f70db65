using System;

namespace TorriTec
{
    public class DownloadEventArgs : EventArgs
    {
        public DownloadEventArgs(bool fileSaved, string[] files)
        {
            FileSaved = fileSaved;
            Files = files;
        }

        public bool FileSaved { get; }

        /// <summary>
        /// Full paths of the main pictures.
        /// </summary>
        public string[] Files { get; }
    }
}
