/*
 * Downloads files over HTTP into per-user, per-meeting folders under BaseFolderPath. Each download
 * goes to a temporary file that is renamed once complete, so the final path appears only after the
 * copy finishes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AlbeMex.Models;

namespace AlbeMex.Services;

public class DownloadFileService : AppDataBase, IDownloadFileService
{
    private readonly System.Net.Http.HttpClient _httpClient;

    public DownloadFileService(System.Net.Http.HttpClient httpClient)
    {
        _httpClient = httpClient;
        // The timeout is set on the injected client itself, so every request made through this
        // instance may run for up to 15 minutes.
        _httpClient.Timeout = TimeSpan.FromMinutes(15);
    }
    
    /// <summary>
    /// Download file to meeting folder.
    /// </summary>
    public async Task<string> DownloadMeetingFileAsync(string downloadUrl, string fileName, string uuid, string meetingId, bool overwrite = false, int? postfix = null)
    {
        CheckAndCreateFolder(uuid, meetingId);
        
        string destinationPath;
        if (!postfix.HasValue)
        {
            destinationPath = Path.Combine(BaseFolderPath, uuid, meetingId, fileName);
        }
        else
        {
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
            var fileExtension = Path.GetExtension(fileName);
            // For example, fileName "talk.mp3" with postfix 2 becomes "talk-2.mp3".
            var fileNameWithPostfix = $"{fileNameWithoutExtension}-{postfix}{fileExtension}";
            destinationPath = Path.Combine(BaseFolderPath, uuid, meetingId, fileNameWithPostfix);
        }

        // An existing file is reused and its path returned without downloading, unless overwrite
        // is true.
        if (overwrite || !File.Exists(destinationPath))
        {
            await DownloadFileAsync(downloadUrl, destinationPath);
        }

        return destinationPath;
    }
    
    private void CheckAndCreateFolder(string uuid, string meetingId)
    {
        CreateFolderIfNotExists(Path.Combine(BaseFolderPath, uuid));
        CreateFolderIfNotExists(Path.Combine(BaseFolderPath, uuid, meetingId));
    }

    public async Task DownloadFileAsync(string downloadUrl, string destination)
    {
        var s = await _httpClient.GetStreamAsync(downloadUrl);
        // Data is written to the destination plus ".tmp", which is created or truncated. Only
        // after the copy finishes is it moved over the destination, replacing any existing file.
        var tempPath = destination + ".tmp";
        using (var fs = new FileStream(tempPath, FileMode.Create))
        {
            await s.CopyToAsync(fs);
        }
        File.Move(tempPath, destination, true);
    }
}
