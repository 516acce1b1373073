/*
 * JSON body sent when finishing an upload: the chunk count and whether chunking was used.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class CompleteFilesRequestModel
{
    [JsonProperty("num_chunks")]
    public int NumberOfChunks { get; set; }
    [JsonProperty("chunk_upload")]
    public bool ChunkUpload { get; set; }
}
