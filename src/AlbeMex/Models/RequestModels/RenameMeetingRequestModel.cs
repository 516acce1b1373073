/*
 * JSON body carrying the new name for a meeting.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class RenameMeetingRequestModel
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;
}
