/*
 * Maps a JSON reply with a status string, a ShortnessName string and a nullable IsPublic flag that
 * stays null when absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class ReurlModel
    {
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        [JsonProperty("shortness_name")]
        public string ShortnessName { get; set; } = string.Empty;

        [JsonProperty("is_public")]
        public bool? IsPublic { get; set; }
    }
}
