/*
 * JSON body for updating the user's name and language; both default to empty strings.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class UserInfoRequestModel
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;
    }
}
