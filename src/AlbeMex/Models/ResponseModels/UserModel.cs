/*
 * Maps basic user fields. CreatedAt is not nullable, so a reply without it leaves
 * DateTime.MinValue instead of null.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.ResponseModels
{
    public class UserModel
    {
        [JsonProperty("uuid")]
        public string Uuid { get; set; } = string.Empty;

        [JsonProperty("account")]
        public string Account { get; set; } = string.Empty;

        [JsonProperty("email")]
        public string Email { get; set; } = string.Empty;

        [JsonProperty("created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
