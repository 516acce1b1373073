/*
 * Filter and paging query for meetings. Every field is nullable, so callers set only the filters
 * they need.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.RequestModels;

public class MeetingsRequestModel
{
    [JsonProperty("page")]
    public int? Page { get; set; }

    [JsonProperty("page_size")]
    public int? PageSize { get; set; }

    [JsonProperty("name")]
    public string? Name { get; set; }

    [JsonProperty("status")]
    public int? Status { get; set; }

    /// <summary>
    /// Dates are passed as preformatted strings, and no format is enforced here.
    /// </summary>
    [JsonProperty("start_date")]
    public string? StartDate { get; set; }

    [JsonProperty("end_date")]
    public string? EndDate { get; set; }

    /// <summary>
    /// Statuses to leave out of the results, typed as Status values rather than the int used by
    /// Status above.
    /// </summary>
    [JsonProperty("exclude_status_list")]
    public List<Status>? ExcludeStatusList { get; set; }
}
