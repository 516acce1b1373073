/*
 * Adds a nullable file id and optional feedback sentiment and comment to the shared meeting
 * fields, including their status change notification.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class TranscriptModel : MeetingModelBase
    {
        [JsonProperty("file_id")]
        public int? FileId { get; set; }

        [JsonProperty("feedback_sentiment")]
        public bool? FeedbackSentiment { get; set; }

        [JsonProperty("feedback_comment")]
        public string? FeedbackComment { get; set; }
    }
}
