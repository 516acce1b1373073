/*
 * Converts between the stored JSON list of speech segments and SentenceModel objects, and numbers
 * speakers. Both conversions are lazy: work happens only on enumeration, and each enumeration of
 * GetSentences deserializes again and builds new objects.
 */
using System.Collections.Generic;
using AlbeMex.Models;
using Newtonsoft.Json;

namespace AlbeMex.Utils;

public static class SentenceModelHelpers
{
    public static IEnumerable<SentenceModel> GetSentences(this string textOfSpeechSegments)
    {
        var speechSegments = JsonConvert.DeserializeObject<List<SpeechSegment>>(textOfSpeechSegments);

        // A null JSON result yields no sentences, because comparing against a null count is false.
        for (int i = 0; i < speechSegments?.Count; ++i)
        {
            SpeechSegment segment = speechSegments[i];
            
            yield return new SentenceModel
            {
                Index = i,
                SpeakerId = segment.SpeakerId,
                TextSpeech = segment.Text,
                StartTime = segment.StartTime,
                EndTime = segment.EndTime,
            };
        }
    }

    /// <summary>
    /// Speakers get 0, 1, 2 in order of first appearance, so IDs A, B, A give 0, 1, 0. The indexes
    /// are written onto the sentences, so on a lazy GetSentences result they are lost at the next
    /// enumeration.
    /// </summary>
    public static void CalculateSpeakerIndex(this IEnumerable<SentenceModel> sentences)
    {
        var speakerIndexes = new Dictionary<string, int>();
        foreach (SentenceModel sentence in sentences)
        {
            if (!speakerIndexes.TryGetValue(sentence.SpeakerId, out int index))
            {
                index = speakerIndexes.Count;
                speakerIndexes.Add(sentence.SpeakerId, index);
            }

            sentence.SpeakerIndex = index;
        }
    }

    public static IEnumerable<SpeechSegment> ToSpeechSegments(this IEnumerable<SentenceModel> sentences)
    {
        foreach (SentenceModel sentence in sentences)
        {
            yield return new SpeechSegment
            {
                StartTime = sentence.StartTime,
                EndTime = sentence.EndTime,
                SpeakerId = sentence.SpeakerId,
                Text = sentence.TextSpeech,
            };
        }
    }
}
