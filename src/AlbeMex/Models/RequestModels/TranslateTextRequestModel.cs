/*
 * JSON body for translating text into the language given by the language code; both fields default
 * to empty.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class TranslateTextRequestModel
    {
        [JsonProperty("text")]
        public string Text { get; set; } = string.Empty;

        [JsonProperty("language_code")]
        public string LanguageCode { get; set; } = string.Empty;
    }
}
