/*
 * Maps a name with two nullable template ids, SummaryCustomTemplateId and SummaryTemplateId;
 * either stays null when its key is absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryTemplateRecommendationModel
    {
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("summary_custom_template_id")]
        public int? SummaryCustomTemplateId { get; set; }

        [JsonProperty("summary_template_id")]
        public int? SummaryTemplateId { get; set; }
    }
}
