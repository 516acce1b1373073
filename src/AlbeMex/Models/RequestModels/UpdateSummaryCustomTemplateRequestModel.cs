/*
 * Partial update body for a custom summary template. Every field is nullable, so callers set only
 * what they change.
 */
using AlbeMex.Models.ResponseModels;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.RequestModels;

public class UpdateSummaryCustomTemplateRequestModel
{
    [JsonProperty("custom_template_name")]
    public string? CustomTemplateName { get; set; }

    /// <summary>
    /// Typed as string here, unlike the int? used for this same key when a template is created.
    /// </summary>
    [JsonProperty("summary_template_id")]
    public string? SummaryTemplateId { get; set; }

    [JsonProperty("is_favorite")]
    public bool? IsFavorite { get; set; }

    [JsonProperty("sections")]
    public List<SummaryCustomTemplateSection>? Sections { get; set; }
}
