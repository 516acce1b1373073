/*
 * Reads a generic JSON reply holding a status string, an access token and a nested error object.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class ResponseModel
    {
        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        /// <summary>
        /// Starts as an empty ErrorModel, so when the key is absent, Message is empty and both
        /// codes are zero rather than Error being null.
        /// </summary>
        [JsonProperty("error")]
        public ErrorModel Error { get; set; } = new ErrorModel();

        [JsonProperty("access_token")]
        public string AccessToken { get; set; } = string.Empty;

        public class ErrorModel
        {
            [JsonProperty("message")]
            public string Message { get; set; } = string.Empty;

            [JsonProperty("status_code")]
            public int StatusCode { get; set; }

            [JsonProperty("code")]
            public int Code { get; set; }
        }
    }
}
