/*
 * Maps one JSON news entry with an id, bundle name, message and language. PublicAt is not
 * nullable, so a missing key leaves it at DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.ResponseModels
{
    public class NewsItemModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("bundle_name")]
        public string BundleName { get; set; } = string.Empty;

        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;

        [JsonProperty("public_at")]
        public DateTime PublicAt { get; set; }
    }
}
