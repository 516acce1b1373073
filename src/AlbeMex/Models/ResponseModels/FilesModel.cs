/*
 * Maps a JSON file record with an id, a storage type, a single upload link, a sequence of chunk
 * upload links and a download link. Each link member is null when the response omits it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace AlbeMex.Models.ResponseModels
{
    public class FilesModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("chunk_upload_links")]
        public IEnumerable<Uri>? ChunkUploadLinks { get; set; }

        [JsonProperty("upload_link")]
        public Uri? UploadLink { get; set; }

        [JsonProperty("storage_type")]
        public string StorageType { get; set; } = string.Empty;

        [JsonProperty("download_link")]
        public Uri? DownloadLink { get; set; }
    }
}
