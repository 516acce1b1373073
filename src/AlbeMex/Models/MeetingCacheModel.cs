/*
 * A snapshot of an in-progress meeting: its status, id, durations, sentence end times and sentence
 * list.
 */
using System.Collections.Generic;
using Avalonia.Collections;
using AlbeMex.Services;

namespace AlbeMex.Models;

public class MeetingCacheModel
{
    public MeetingCacheStatus Status { get; set; }
    public int MeetingId { get; set; }
    public int RecordFileDuration { get; set; }
    /// <summary>
    /// Reads MeetingPostProcessor.CurrentDuration once, when the object is created. Later changes
    /// to that value do not show up here.
    /// </summary>
    public int MeetingDuration { get; set; } = MeetingPostProcessor.CurrentDuration;
    public List<int> EndSecondsList { get; set; } = new();
    public AvaloniaList<SentenceModel> Sentences { get; set; } = new();
}
