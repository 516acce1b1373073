/*
 * JSON body naming the target language for a translation.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class CreateTranslationRequestModel
    {
        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;
    }
}
