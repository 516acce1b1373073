/*
 * Maps a login reply: uuid, account, email and the access and refresh tokens. Each is an empty
 * string rather than null when its key is missing.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class UserLoginModel
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; } = string.Empty;

        [JsonProperty("account")]
        public string Account { get; set; } = string.Empty;

        [JsonProperty("access_token")]
        public string AccessToken { get; set; } = string.Empty;

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; } = string.Empty;

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;
    }
}
