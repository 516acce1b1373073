/*
 * Query flag for custom summary templates; when null, the favorite filter is left unspecified.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class SummaryCustomTemplatesRequestModel
{
    [JsonProperty("is_included_favorite")]
    public bool? IsIncludedFavorite { get; set; }
}
