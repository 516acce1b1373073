/*
 * Paged news query. The bundle id comes from app settings, the page starts at 1 and the order
 * defaults to descending.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class NewsRequestModel
{
    [JsonProperty("bundle_id")]
    public int BundleId { get; set; } = App.AppSettings.BundleId;

    [JsonProperty("language")]
    public string Language { get; set; } = string.Empty;

    [JsonProperty("page")]
    public int Page { get; set; } = 1;

    [JsonProperty("order_by")]
    public string OrderBy { get; set; } = "desc";
};
