/*
 * Application error codes start at 600 and are grouped by page or feature, each group opening at
 * its own multiple of ten.
 */
namespace AlbeMex.Models;

public enum ErrorCode
{
    /// <summary>未知錯誤。</summary>
    Unknown = 600,

#region : OPENAI-RTC
    PageRecordMissSourceLanguage = 700,
    PageRecordRTCPeerConnectionFailed = 701,
    PageRecordAsrDataChannel = 702,
    PageRecordAsrAudioSource = 703,
    PageRecordCsdOfferService = 704,
    PageRecordAsrNegotiate = 705,
    PageRecordStopMeetingFail = 706,
#endregion
#region : PageReviewMeeting
    PageReviewMeetingInitFail = 710,
    PageReviewMeetingGetSummaryFail = 711,
    PageReviewMeetingRequestSummaryFail = 712,
    PageReviewMeetingRetrySummaryFail = 713,
    PageReviewMeetingGetSummariesFail = 714,
    /// <summary>
    /// Members without a value count on from the one before, so these four are 715, 716, 717 and
    /// 718; inserting a member above them shifts them all.
    /// </summary>
    PageReviewMeetingToggleIsPinnedFail,
    PageReviewMeetingDownloadAudioFileFail,
    PageReviewMeetingModifyTranscriptFail,
    PageReviewMeetingRenameMeetingFail,
#endregion
#region : PageLobby
    PageLobbySelectAudioFilesFail = 720,
    /// <summary>
    /// These also count on from 720, giving 721, 722 and 723.
    /// </summary>
    PageLobbyDeleteMeetingsFail,
    PageLobbyLogoutFail,
    PageLobbyChangePasswordFail,
#endregion
    PageLoginFail = 730,
#region : Popup
    /// <summary>
    /// Each popup code opens its own decade: 740, 750 and 760.
    /// </summary>
    PopupDownloadDocumentRequestDownloadDocumentFail = 740,
    PopupShareSettingModifyIsPublicFail = 750,
    PopupDownloadInstallerDownloadDocumentFail = 760,
#endregion
    ModifyUserInfoFail = 800,
    FetchAllInfoFail = 810,
    CheckAppVersionFail = 820,
    IncreaseDurationFail = 830,
    CreateSummaryFeedbackFail = 840,
}
