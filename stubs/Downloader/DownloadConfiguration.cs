// Replacement for the Downloader library's DownloadConfiguration: the download options the program sets.
namespace Downloader
{
    /// <summary>Options of a download; the program sets ParallelDownload and reads nothing back.</summary>
    public class DownloadConfiguration
    {
        /// <summary>Whether a file is fetched in several parts at once.</summary>
        public bool ParallelDownload { get; set; }
    }
}
