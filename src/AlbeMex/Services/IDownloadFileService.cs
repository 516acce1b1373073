using System.Threading.Tasks;

namespace AlbeMex.Services;

public interface IDownloadFileService
{
    /// <summary>
    /// Returns the destination path whether or not a download took place.
    /// </summary>
    Task<string> DownloadMeetingFileAsync(string downloadUrl, string fileName, string uuid, string meetingId, bool overwrite = false, int? postfix = null);

    Task DownloadFileAsync(string downloadUrl, string destination);
}
