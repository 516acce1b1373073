/*
 * JSON body for opening a stream meeting: an SDP offer and the source languages to recognize.
 * Unlike the two-way variant, its options carry no target languages.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.RequestModels;

public class CreateStreamMeetingRequestModel
{
    /// <summary>
    /// Both members are nullable and have no default, so they serialize as null unless set.
    /// </summary>
    [JsonProperty("offer")]
    public OfferModel? Offer { get; set; }

    [JsonProperty("options")]
    public OptionsModel? Options { get; set; }

    public class OfferModel
    {
        [JsonProperty("sdp")]
        public string SDP { get; set; } = string.Empty;

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
    }

    public class OptionsModel
    {
        [JsonProperty("source_languages")]
        public string[] SourceLanguages { get; set; } = Array.Empty<string>();
    }
}
