/*
 * JSON body for opening a two-way stream meeting: an SDP offer, plus options listing the languages
 * to auto-detect and the languages to translate into.
 */
using Newtonsoft.Json;
using System;

namespace AlbeMex.Models.RequestModels;

public class CreateStreamMeetingBidiRequestModel
{
    /// <summary>
    /// Offer and Options have no default, so they serialize as null unless the caller sets them.
    /// </summary>
    [JsonProperty("offer")]
    public OfferModel Offer { get; set; }

    [JsonProperty("options")]
    public OptionsModel Options { get; set; }

    public class OfferModel
    {
        [JsonProperty("sdp")]
        public string SDP { get; set; } = string.Empty;

        [JsonProperty("type")]
        public string Type { get; set; } = string.Empty;
    }

    public class OptionsModel
    {
        /// <summary>
        /// Both arrays default to empty, so they serialize as [] rather than null.
        /// </summary>
        [JsonProperty("auto_detect_source_languages")]
        public string[] AutoDetectSourceLanguages { get; set; } = Array.Empty<string>();

        [JsonProperty("target_languages")]
        public string[] TargetLanguages { get; set; } = Array.Empty<string>();
    }
}
