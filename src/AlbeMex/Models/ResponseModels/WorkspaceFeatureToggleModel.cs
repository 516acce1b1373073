/*
 * Holds one feature flag read from JSON, false when absent.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class WorkspaceFeatureToggleModel
    {
        [JsonProperty("bidirectional_transcript")]
        public bool BidirectionalTranscript { get; set; }
    }
}
