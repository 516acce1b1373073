/*
 * JSON body that registers a file before upload, with storage type, file name and chunking
 * settings. The string fields default to empty strings.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class CreateFilesRequestModel
{
    [JsonProperty("storage_type")]
    public string StorageType { get; set; } = string.Empty;

    [JsonProperty("filename")]
    public string FileName { get; set; } = string.Empty;

    [JsonProperty("chunk_upload")]
    public bool ChunkUpload { get; set; }

    [JsonProperty("num_chunks")]
    public int NumberOfChunks { get; set; }
}
