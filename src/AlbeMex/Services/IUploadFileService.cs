using AlbeMex.Models;
using AlbeMex.Models.ResponseModels;
using System.Threading.Tasks;

namespace AlbeMex.Services;

public interface IUploadFileService
{
    void TryDeleteUploadFolder();

    /// <summary>
    /// The chunk limit is passed in by the caller; it is not fixed here.
    /// </summary>
    Task UploadFilesToAzureBlobAsync(FilesModel files, UploadAudioFileModel uploadAudioFile, int maxChunkSize);
}
