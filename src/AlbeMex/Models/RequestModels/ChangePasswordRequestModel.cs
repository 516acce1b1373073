/*
 * JSON body for changing a password; the old and new values default to empty strings, never null.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class ChangePasswordRequestModel
    {
        [JsonProperty("old_password")]
        public string OldPassword { get; set; } = string.Empty;

        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;
    }
}
