/*
 * Maps a summary template from JSON. When the reply omits them, TemplateType stays "standup",
 * Language stays "zh-TW" and Sections stays an empty list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.ResponseModels
{
    public class SummaryTemplateModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("category")]
        public int Category { get; set; }

        [JsonProperty("template_type")]
        public string TemplateType { get; set; } = "standup";

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        [JsonProperty("language")]
        public string Language { get; set; } = "zh-TW";

        /// <summary>
        /// Uses SummaryCustomTemplateSection, so its rule of writing Title and Content only after
        /// they were set applies here too.
        /// </summary>
        [JsonProperty("sections")]
        public List<SummaryCustomTemplateSection> Sections { get; set; }
            = new List<SummaryCustomTemplateSection>();
    }
}
