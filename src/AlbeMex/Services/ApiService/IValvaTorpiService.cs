/*
 * Declares the operations of an API service for meetings and their transcripts, translations and
 * summaries, as well as summary templates, users, workspaces, coupons, files, news and the app
 * version. Every member except GetAllMeetings returns a Task. Most meeting-scoped calls take an
 * optional workspaceAlias that defaults to an empty string, and user-scoped calls take a uuid that
 * defaults to "me". Several results are nullable, so callers of those members must handle null.
 */
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlbeMex.Services.ApiService;

/// <summary>
/// Callers depend only on this contract, so a new API call needs a member here and in each
/// implementation, and changing a signature touches every caller.
/// </summary>
public interface IValvaTorpiService
{
    /// <summary>
    /// This is the only synchronous member. The date filters are strings, each filter defaults to
    /// null, and statuses are given as a list to exclude.
    /// </summary>
    IEnumerable<MeetingModel> GetAllMeetings(string? startDate = null, string? endDate = null, List<Status>? excludeStatusList = null, string workspaceAlias = "");

    Task ChangePasswordAsync(ChangePasswordRequestModel changePasswordRequestModel);

    Task CreateSummaryFeedbackAsync(int summaryId, CreateSummaryFeedbackRequestModel createSummaryFeedbackRequestModel);

    Task RefreshTokenAsync();

    /// <summary>
    /// The wanted pin state is passed in as isPinned, next to the meeting and summary ids.
    /// </summary>
    Task ToggleIsPinnedOfSummaryAsync(int meetingId, int summaryId, bool isPinned, string workspaceAlias = "");

    Task<AppVersionModel> GetAppVersionAsync();

    Task<CompleteModel> CompleteFilesAsync(int fileId, CompleteFilesRequestModel completeFilesRequestModel);

    Task<CouponReceiveModel> CreateCouponReceiveAsync(string couponNo);

    Task<EligibilitiesModel> CheckoutEligibilitiesAsync();

    Task<FilesModel> CreateFilesAsync(CreateFilesRequestModel createFilesRequestModel);

    Task<IEnumerable<MeetingModel>> GetMeetingsAsync(MeetingsRequestModel meetingsRequestModel, string workspaceAlias = "");

    /// <summary>
    /// The request model is optional and defaults to null, as it does in GetSummaryTemplatesAsync.
    /// </summary>
    Task<IEnumerable<SummaryCustomTemplateModel>> GetSummaryCustomTemplatesAsync(SummaryCustomTemplatesRequestModel? summaryCustomTemplatesRequestModel = default, string workspaceAlias = "");

    Task<IEnumerable<SummaryModel>> GetSummariesAsync(int meetingId, string workspaceAlias = "");

    Task<IEnumerable<SummaryPurposeModel>> GetSummaryPurposesAsync();

    Task<IEnumerable<SummaryRoleModel>> GetSummaryRolesAsync();

    Task<IEnumerable<SummaryTemplateModel>> GetSummaryTemplatesAsync(SummaryTemplatesRequestModel? summaryTemplatesRequestModel = null, string workspaceAlias = "");

    Task<IEnumerable<SummaryTemplateRecommendationModel>> GetSummaryTemplateRecommendationsAsync(string workspaceAlias = "");

    Task<IEnumerable<TranscriptModel>> GetTranscriptsAsync(int meetingId, string workspaceAlias = "");

    Task<IEnumerable<TranslationModel>> GetTranslationsAsync(int meetingId, string workspaceAlias = "");

    Task<MeetingModel> GetMeetingAsync(int meetingId, string workspaceAlias = "");

    Task<MeetingModel> PublicMeetingAsync(int meetingId, PublicMeetingRequestModel publicMeetingRequestModel);

    Task<MeetingModel> RenameMeetingAsync(int meetingId, RenameMeetingRequestModel renameMeetingRequestModel, string workspaceAlias = "");

    /// <summary>
    /// The result is nullable, so a caller must be ready for no meeting to come back.
    /// </summary>
    Task<MeetingModel?> CreateMeetingAsync(CreateMeetingRequestModel createMeetingRequestModel, string workspaceAlias = "");

    Task<NewsModel> GetNewsAsync(NewsRequestModel newsRequestModel);

    Task<QuotaModel> GetQuotaAsync(string workspaceAlias = "");

    Task<ResponseModel> DeleteSummaryCustomTemplateAsync(int customTemplateId, string workspaceAlias = "");

    Task<ResponseModel> DeleteUserInfoImageAsync(string uuid = "me");

    Task<ResponseModel> IncreaseMeetingDurationAsync(int meetingId, IncreaseMeetingDurationRequestModel increaseMeetingDurationRequestModel);

    Task<ResponseModel> ModifyTranscriptAsync(int meetingId, int transcriptId, ModifyTranscriptRequestModel modifyTranscriptRequestModel, string workspaceAlias = "");

    Task<ResponseModel> ModifyUserInfoAsync(UserInfoRequestModel userInfoRequestModel, string uuid = "me");

    /// <summary>
    /// Takes a local file path rather than image bytes.
    /// </summary>
    Task<ResponseModel> ModifyUserInfoImageAsync(string filePath, string uuid = "me");

    Task<ResponseModel> UserLogoutAsync();

    /// <summary>
    /// The result is nullable, unlike DeleteSummaryCustomTemplateAsync, which returns a plain
    /// ResponseModel.
    /// </summary>
    Task<ResponseModel?> DeleteMeetingAsync(int meetingId, string workspaceAlias = "");

    /// <summary>
    /// Unlike CreateStreamMeetingAsync, this variant has a non-nullable result and takes its own
    /// request model type.
    /// </summary>
    Task<StreamMeetingModel> CreateStreamMeetingBidiAsync(int meetingId, CreateStreamMeetingBidiRequestModel createStreamMeetingBidiRequestModel, string workspaceAlias = "");

    Task<StreamMeetingModel?> CreateStreamMeetingAsync(int meetingId, CreateStreamMeetingRequestModel createStreamMeetingRequestModel, string workspaceAlias = "");

    Task<SummaryCustomTemplateModel> CreateSummaryCustomTemplateAsync(CreateSummaryCustomTemplateRequestModel createSummaryCustomTemplateRequestModel, string workspaceAlias = "");

    Task<SummaryCustomTemplateModel> GetSummaryCustomTemplateAsync(int customTemplateId, string workspaceAlias = "");

    Task<SummaryCustomTemplateModel> UpdateSummaryCustomTemplateAsync(int customTemplateId, UpdateSummaryCustomTemplateRequestModel updateSummaryCustomTemplateRequestModel, string workspaceAlias = "");

    /// <summary>
    /// Latest-item lookups differ in nullability: GetLatestTranscriptAsync may yield null, while
    /// this one and GetLatestTranslationAsync do not.
    /// </summary>
    Task<SummaryModel> GetLatestSummaryAsync(int meetingId, string workspaceAlias = "");

    Task<SummaryModel> GetSummaryAsync(int meetingId, int summaryId, string workspaceAlias = "");

    Task<SummaryModel> RetrySummaryAsync(int meetingId, int summaryId, string workspaceAlias = "");

    /// <summary>
    /// Summary creation may yield null, while RetrySummaryAsync always returns a model.
    /// </summary>
    Task<SummaryModel?> CreateSummaryAsync(int meetingId, CreateSummaryRequestModel createSummaryRequestModel, string workspaceAlias = "");

    Task<SummaryTemplateModel> GetSummaryTemplateAsync(int templateId);

    Task<SummaryTemplateQuotaModel> GetSummaryTemplateQuotaAsync(string workspaceAlias = "");

    Task<TranscriptModel> CreateTranscriptAsync(int meetingId, CreateTranscriptRequestModel createTranscriptRequestModel, string workspaceAlias = "");

    Task<TranscriptModel> GetTranscriptAsync(int meetingId, int transcriptId, string workspaceAlias = "");

    Task<TranscriptModel> HandwriteTranscriptAsync(int meetingId, ModifyTranscriptRequestModel modifyTranscriptRequestModel, string workspaceAlias = "");

    Task<TranscriptModel?> GetLatestTranscriptAsync(int meetingId, string workspaceAlias = "");

    Task<TranslationModel> CreateTranslationAsync(int meetingId, CreateTranslationRequestModel createTranslationRequestModel, string workspaceAlias = "");

    Task<TranslationModel> GetLatestTranslationAsync(int meetingId, string workspaceAlias = "");

    Task<TranslationModel> GetTranslationAsync(int meetingId, int translationId, string workspaceAlias = "");

    Task<Uri> GetReurlAsync(ReurlRequestModel reurlRequestModel);

    /// <summary>
    /// Omitting uuid passes "me" here and in the other user calls.
    /// </summary>
    Task<UserInfoModel> GetUserInfoAsync(string uuid = "me");

    Task<UserLoginModel> UserLoginAsync(UserLoginRequestModel userLoginRequestModel);

    Task<UserModel> GetUserAsync(string uuid = "me");

    Task<UserSubscriptionModel> GetUserSubscriptionAsync(string uuid = "me");

    /// <summary>
    /// These workspace lookups need workspaceAlias, which has no default here, unlike the
    /// meeting-scoped calls.
    /// </summary>
    Task<WorkspaceFeatureToggleModel> GetWorkspaceFeatureTogglesAsync(string workspaceAlias);

    Task<WorkspaceModel> GetWorkspaceAsync(string workspaceAlias);

    Task<WorkspacesModel> GetWorkspacesAsync();

    /// <summary>
    /// Returns the raw bytes of the document rather than a model or a path.
    /// </summary>
    Task<byte[]> GetBlobOfDownloadDocumentAsync(DownloadDocumentRequestModel downloadDocumentRequestModel);

    Task<int> GetWorkspaceMemberCountAsync(string workspaceAlias);

    /// <summary>
    /// May return null, so the caller must handle a missing translated text.
    /// </summary>
    Task<string?> TranslateTextAsync(TranslateTextRequestModel translateTextRequestModel);
}
