// Replacement for the Downloader library's DownloadService: the program declares a variable of this type and never uses it.
namespace Downloader
{
    /// <summary>A file download service. The program only declares a (null) variable of this type, so it has no members.</summary>
    public class DownloadService
    {
    }
}
