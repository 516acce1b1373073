/*
 * Maps a summary template record from JSON with a nullable Id and SummaryTemplateId, a name,
 * favorite and active flags, and a list of sections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryCustomTemplateModel
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("summary_template_id")]
        public int? SummaryTemplateId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("is_favorite")]
        public bool IsFavorite { get; set; }

        [JsonProperty("is_active")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Starts as an empty list, so a reply without sections gives an empty list rather than
        /// null.
        /// </summary>
        [JsonProperty("sections")]
        public List<SummaryCustomTemplateSection> Sections { get; set; }
            = new List<SummaryCustomTemplateSection>();
    }
}
