/*
 * Holds a single text string from a JSON reply, empty when absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class TranslateTextModel
    {
        [JsonProperty("text")]
        public string Text { get; set; } = string.Empty;
    }
}
