/*
 * JSON body for pinning a summary; the IsPinned property is written under the "is_pin" key.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels
{
    public class ToggleIsPinnedOfSummaryRequestModel
    {
        [JsonProperty("is_pin")]
        public bool IsPinned { get; set; }
    }
}
