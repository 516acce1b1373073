/*
 * Maps a subscription level, bundle name and expiry time; a missing expiry reads as
 * DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.ResponseModels
{
    public class UserSubscriptionModel
    {
        [JsonProperty("level")]
        public int Level { get; set; }

        [JsonProperty("bundle_name")]
        public string BundleName { get; set; } = string.Empty;

        [JsonProperty("expired_at")]
        public DateTime ExpiredAt { get; set; }
    }
}
