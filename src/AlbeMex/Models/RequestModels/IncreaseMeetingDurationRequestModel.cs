/*
 * JSON body with an integer duration by which to extend a meeting.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class IncreaseMeetingDurationRequestModel
{
    [JsonProperty("duration")]
    public int Duration { get; set; }
}
