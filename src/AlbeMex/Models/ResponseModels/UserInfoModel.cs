/*
 * Maps user profile fields from JSON. Uuid, name and language default to empty strings, while
 * Image is nullable and stays null when absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class UserInfoModel
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("image")]
        public string? Image { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;
    }
}
