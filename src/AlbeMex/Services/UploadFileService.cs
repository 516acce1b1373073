using AlbeMex.Models;
using AlbeMex.Models.ResponseModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlbeMex.Services;

/// <summary>
/// Puts the bytes of an audio file to the blob storage links that the server gives: the whole file to the upload
/// link, or one chunk of at most maxChunkSize bytes to each chunk upload link.
/// </summary>
public class UploadFileService : AppDataBase, IUploadFileService
{
    private readonly HttpClient _httpClient;
    private readonly string _uploadFolderPath;

    public UploadFileService(HttpClient httpClient)
    {
        _httpClient = httpClient;
        // HttpClient allows Timeout to be set only before its first request. Fifteen minutes
        // covers one large PUT.
        _httpClient.Timeout = TimeSpan.FromMinutes(15);
        _uploadFolderPath = Path.Combine(BaseFolderPath, "upload");
    }

    public void TryDeleteUploadFolder()
    {
        try
        {
            if (Directory.Exists(_uploadFolderPath))
            {
                Directory.Delete(_uploadFolderPath, true);
            }
        }
        catch (Exception e)
        {
            App.Logger.PrintExceptionDetails(e);
        }
    }

    /// <summary>
    /// With no chunk links, the whole file goes to UploadLink in one PUT. Otherwise each link gets
    /// the next maxChunkSize bytes.
    /// </summary>
    public async Task UploadFilesToAzureBlobAsync(FilesModel files, UploadAudioFileModel uploadAudioFile, int maxChunkSize)
    {
        var cancellationToken = uploadAudioFile.CancellationTokenSource.Token;
        List<Uri> links = files.ChunkUploadLinks?.ToList() ?? new List<Uri>();
        if (links.Count == 0)
        {
            links.Add(files.UploadLink!);
        }

        await using var fileStream = File.OpenRead(uploadAudioFile.FilePath);
        // With one link the buffer is the whole file. Example: a 25 MB file, 10 MB chunks and 3
        // links send 10, 10 and 5 MB.
        var buffer = new byte[links.Count == 1 ? fileStream.Length : maxChunkSize];
        foreach (var link in links)
        {
            // Does not throw at end of file, so the last chunk may be short or empty.
            var length = await fileStream.ReadAtLeastAsync(buffer, buffer.Length, false, cancellationToken);
            using var request = new HttpRequestMessage(HttpMethod.Put, link);
            request.Content = new ByteArrayContent(buffer, 0, length);
            // Azure Blob Storage requires the blob type on a Put Blob request.
            request.Headers.Add("x-ms-blob-type", "BlockBlob");
            using var response = await _httpClient.SendAsync(request, cancellationToken);
            // A failed chunk throws, and the later chunks are not sent.
            response.EnsureSuccessStatusCode();
        }
    }
}
