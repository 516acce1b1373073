/*
 * Per-user stored values: Uuid and the tokens, the language mode and language choices, the
 * onboarding flag, the workspace alias, the current meeting cache, and the meetings whose
 * transcripts need reloading. CurrentMeetingInfo and the id set start as new empty objects rather
 * than null.
 */
using System.Collections.Generic;
using AlbeMex.Services;

namespace AlbeMex.Models;

public class StorageModel
{
    public string Uuid { get; set; } = string.Empty;
    public string AccessToken { get; set; } = string.Empty;
    public string RefreshToken { get; set; } = string.Empty;
    public int LanguageMode { get; set; }
    public string Language { get; set; } = string.Empty;
    public string SourceLanguage { get; set; } = string.Empty;
    public string TargetLanguage { get; set; } = string.Empty;
    public string SecondarySourceLanguage { get; set; } = string.Empty;
    public bool IsSkipOnboarding { get; set; }
    public MeetingCacheModel CurrentMeetingInfo { get; set; } = new();
    public int TestInt { get; set; }
    public string WorkspaceAlias { get; set; } = string.Empty;
    /// <summary>
    /// This is a HashSet, so adding an id that is already present leaves the set unchanged.
    /// </summary>
    public HashSet<int> MeetingIdsOfNeedReloadTranscript { get; set; } = new();
}
