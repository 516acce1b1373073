/*
 * One timed text segment with its speaker. Newtonsoft.Json attributes map it from snake_case keys,
 * and those key names apply only when Newtonsoft.Json does the serializing.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace AlbeMex.Models;

public class SpeechSegment
{
    [JsonProperty("start_time")] public float StartTime { get; set; }

    [JsonProperty("end_time")] public float EndTime { get; set; }

    [JsonProperty("speaker_id")] public string SpeakerId { get; set; } = string.Empty;

    [JsonProperty("text")] public string Text { get; set; } = string.Empty;
}
