/*
 * Query for summary templates by an optional category and a language, which defaults to empty.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class SummaryTemplatesRequestModel
{
    [JsonProperty("category")]
    public int? Category { get; set; }

    [JsonProperty("language")]
    public string Language { get; set; } = string.Empty;
}
