/*
 * JSON login body carrying an account and a password, each defaulting to an empty string.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class UserLoginRequestModel
    {
        [JsonProperty("account")]
        public string Account { get; set; } = string.Empty;

        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;
    }
}
