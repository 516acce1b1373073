using AlbeMex.Models;
using System.Collections.Generic;

namespace AlbeMex.Services;

public interface ILocalStorageService
{
    StorageModel Data { get; }

    /// <summary>
    /// Every argument is optional and nullable, so callers name only the fields they pass, as
    /// MeetingPostProcessor does with currentMeetingInfo.
    /// </summary>
    void SetData(string uuid = null, string accessToken = null, string refreshToken = null, string language = null,
        string sourceLanguage = null, string targetLanguage = null, bool? isSkipOnboarding = null, int? testInt = null,
        MeetingCacheModel currentMeetingInfo = null, HashSet<int> meetingIdsOfNeedReloadTranscript = null, string workspaceAlias = null, int? languageMode = null, string secondarySourceLanguage = null);

    void SetDefaultValue();
}
