/*
 * JSON body setting whether a meeting is public; the flag defaults to false.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class PublicMeetingRequestModel
{
    [JsonProperty("is_public")]
    public bool IsPublic { get; set; }
}
