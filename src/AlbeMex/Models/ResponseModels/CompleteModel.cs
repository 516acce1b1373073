/*
 * Carries one parsed JSON record with an id, name, verification flag and storage type. The
 * download link and both timestamps are nullable, so they stay null when the response omits them.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.ResponseModels
{
    public class CompleteModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("is_verified")]
        public bool IsVerified { get; set; }

        [JsonProperty("storage_type")]
        public string StorageType { get; set; } = string.Empty;

        [JsonProperty("download_link")]
        public Uri? DownloadLink { get; set; }

        [JsonProperty("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonProperty("expired_at")]
        public DateTime? ExpiredAt { get; set; }
    }
}
