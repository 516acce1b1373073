/*
 * JSON body for creating a custom summary template from an optional base template id, a name, its
 * sections and a favorite flag.
 */
using AlbeMex.Models.ResponseModels;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.RequestModels;

public class CreateSummaryCustomTemplateRequestModel
{
    [JsonProperty("summary_template_id")]
    public int? SummaryTemplateId { get; set; }
    [JsonProperty("custom_template_name")]
    public string CustomTemplateName { get; set; } = string.Empty;
    /// <summary>
    /// Reuses the section type from the response models, so sections serialize with that type's
    /// JSON names.
    /// </summary>
    [JsonProperty("sections")]
    public List<SummaryCustomTemplateSection> Sections { get; set; } = [];
    [JsonProperty("is_favorite")]
    public bool IsFavorite { get; set; } = false;
}
