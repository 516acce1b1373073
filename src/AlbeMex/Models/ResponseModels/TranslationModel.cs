/*
 * Extends the shared meeting fields with a nullable file id, optional feedback sentiment and
 * comment, and a language string that is empty when absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class TranslationModel : MeetingModelBase
    {
        [JsonProperty("file_id")]
        public int? FileId { get; set; }

        [JsonProperty("feedback_sentiment")]
        public bool? FeedbackSentiment { get; set; }

        [JsonProperty("feedback_comment")]
        public string? FeedbackComment { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;
    }
}
