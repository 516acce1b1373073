/*
 * Extends the shared meeting fields with a name, duration, visibility flag, user id and summary
 * flag. It also converts itself into a MeetingContentModel that carries an index supplied by the
 * caller.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class MeetingModel : MeetingModelBase, IMeetingModel
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("duration")]
        public int Duration { get; set; }

        [JsonProperty("is_public")]
        public bool IsPublic { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; } = string.Empty;

        [JsonProperty("has_summary")]
        public bool HasSummary { get; set; }

        public bool IsChecked { get; set; }

        /// <summary>
        /// Copies id, name, status, duration, creation time and summary flag into the new model.
        /// The download link, update time, visibility and user id are left out, and i becomes Index
        /// unchanged.
        /// </summary>
        public MeetingContentModel ToMeetingContentModel(int i)
        {
            return new MeetingContentModel
            {
                Id = this.Id,
                Name = this.Name,
                Status = this.Status,
                Duration = this.Duration,
                CreatedAt = this.CreatedAt,
                HasSummary = this.HasSummary,
                Index = i,
            };
        }
    }
}
