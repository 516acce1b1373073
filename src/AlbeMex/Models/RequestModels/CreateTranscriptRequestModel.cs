/*
 * JSON body listing the source languages for a transcript; the list is null when left unset.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.RequestModels;

public class CreateTranscriptRequestModel
{
    [JsonProperty("source_languages")]
    public List<string>? SourceLanguages { get; set; }
}
