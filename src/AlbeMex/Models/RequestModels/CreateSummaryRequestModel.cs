/*
 * JSON body for requesting a summary. It holds optional role, purpose and template ids, a topic,
 * an output language, and whether to produce speaker dialogue.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class CreateSummaryRequestModel
    {
        /// <summary>
        /// Unset nullable ids are written as JSON null, not left out, because no null-handling
        /// setting is applied here.
        /// </summary>
        [JsonProperty("summary_role_id")]
        public int? SummaryRoleId { get; set; }

        [JsonProperty("summary_purpose_id")]
        public int? SummaryPurposeId { get; set; }

        [JsonProperty("topic")]
        public string Topic { get; set; } = string.Empty;

        [JsonProperty("language")]
        public string Language { get; set; } = string.Empty;

        /// <summary>
        /// The built-in and custom template ids are separate fields, and nothing here requires that
        /// only one is set.
        /// </summary>
        [JsonProperty("summary_template_id")]
        public int? SummaryTemplateId { get; set; }

        [JsonProperty("summary_custom_template_id")]
        public int? SummaryCustomTemplateId { get; set; }

        [JsonProperty("generate_speaker_dialogue")]
        public bool GenerateSpeakerDialogue { get; set; }
    }
}
