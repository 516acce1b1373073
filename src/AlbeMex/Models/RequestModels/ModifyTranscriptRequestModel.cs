/*
 * JSON body that replaces a transcript's content with a sequence of speech segments, empty by
 * default.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.RequestModels;

public class ModifyTranscriptRequestModel
{
    [JsonProperty("content")]
    public IEnumerable<SpeechSegment>? Content { get; set; } = new List<SpeechSegment>();
}
