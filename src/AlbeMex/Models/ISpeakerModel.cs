/*
 * Pairs a speaker's integer index with an optional string identifier.
 */
namespace AlbeMex.Models;

public interface ISpeakerModel
{
    public int SpeakerIndex { get; set; }
    public string? SpeakerId { get; set; }
}
