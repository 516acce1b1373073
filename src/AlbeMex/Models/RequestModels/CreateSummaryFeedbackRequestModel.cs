/*
 * JSON body for summary feedback: a true or false sentiment and a comment that defaults to empty.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class CreateSummaryFeedbackRequestModel
    {
        [JsonProperty("sentiment")]
        public bool Sentiment { get; set; }

        [JsonProperty("comment")]
        public string Comment { get; set; } = string.Empty;
    }
}
