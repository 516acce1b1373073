/*
 * Fetches a meeting's transcripts, summaries and translations from a remote API and returns them
 * as typed models. Each fetch picks a meeting-level or workspace-level URI builder, sends a GET
 * with no body through InvokeApiAsync, and deserializes the "result" member of the response. The
 * "latest" methods make two calls: they list the items, then fetch the first entry in full by its
 * Id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Models.RequestModels;

namespace AlbeMex.Services.ApiService;

public partial class ValvaTorpiService : IValvaTorpiService
{
    #region API Calls
    // Transcript Controller Invocation Methods
    public async Task<IEnumerable<TranscriptModel>> GetTranscriptsAsync(int meetingId, string workspaceAlias = "")
    {
        // Only an exact empty string selects the meeting-level route. Any other value, including
        // null, goes to the workspace builder.
        Uri requestUri = workspaceAlias is "" ? BuildMeetingTranscriptsRequestUri(meetingId) : BuildWorkspaceMeetingTranscriptsRequestUri(workspaceAlias, meetingId);
        dynamic result = await InvokeApiAsync(HttpMethod.Get, requestUri, null);
        // The dynamic response's result member is turned back into text and then deserialized into
        // the model list.
        return JsonConvert.DeserializeObject<IEnumerable<TranscriptModel>>(result.result.ToString());
    }
    public async Task<TranscriptModel> GetTranscriptAsync(int meetingId, int transcriptId, string workspaceAlias = "")
    {
        Uri requestUri = workspaceAlias is "" ? BuildMeetingTranscriptRequestUri(meetingId, transcriptId) : BuildWorkspaceMeetingTranscriptRequestUri(workspaceAlias, meetingId, transcriptId);
        dynamic result = await InvokeApiAsync(HttpMethod.Get, requestUri, null);
        return JsonConvert.DeserializeObject<TranscriptModel>(result.result.ToString());
    }

    // Summary Controller Invocation Methods
    public async Task<SummaryModel> GetLatestSummaryAsync(int meetingId, string workspaceAlias = "")
    {
        // The first entry of the list is treated as the latest. An empty list gives null here, so
        // the method returns null without making a second request.
        SummaryModel? firstSummary = (await GetSummariesAsync(meetingId, workspaceAlias)).FirstOrDefault();

        // If there are no available summaries, return, else, attach the metadata
        if (firstSummary is null)
            return null;

        // A second request loads the full summary. Its CreatedAt and UpdatedAt are then
        // overwritten with the values from the list entry. For example, a list entry with Id 7
        // leads to a fetch of summary 7, which is returned carrying that entry's timestamps.
        var latestSummary = await GetSummaryAsync(meetingId, firstSummary.Id, workspaceAlias);
        latestSummary.CreatedAt = firstSummary.CreatedAt;
        latestSummary.UpdatedAt = firstSummary.UpdatedAt;

        return latestSummary;
    }

    public async Task<IEnumerable<SummaryModel>> GetSummariesAsync(int meetingId, string workspaceAlias = "")
    {
        Uri requestUri = workspaceAlias is "" ? BuildMeetingSummariesRequestUri(meetingId) : BuildWorkspaceMeetingSummariesRequestUri(workspaceAlias, meetingId);
        dynamic result = await InvokeApiAsync(HttpMethod.Get, requestUri, null);
        return JsonConvert.DeserializeObject<IEnumerable<SummaryModel>>(result.result.ToString());
    }
    public async Task<SummaryModel> GetSummaryAsync(int meetingId, int summaryId, string workspaceAlias = "")
    {
        // The same empty-string test decides between the meeting and workspace routes.
        Uri requestUri = workspaceAlias is "" ?
            BuildMeetingSummaryRequestUri(meetingId, summaryId) :
            BuildWorkspaceMeetingSummaryRequestUri(workspaceAlias, meetingId, summaryId);
        dynamic result = await InvokeApiAsync(HttpMethod.Get, requestUri, null);
        return JsonConvert.DeserializeObject<SummaryModel>(result.result.ToString());
    }

    // Translation Controller invocation methods
    public async Task<TranslationModel> GetLatestTranslationAsync(int meetingId, string workspaceAlias = "")
    {
        // Follows the same list-then-fetch pattern as the summary path and returns null when no
        // translations exist.
        TranslationModel? firstTranslation = (await GetTranslationsAsync(meetingId, workspaceAlias)).FirstOrDefault();

        if (firstTranslation is null)
            return null;

        // The detailed translation keeps the list entry's timestamps rather than its own.
        var latestTranslation = await GetTranslationAsync(meetingId, firstTranslation.Id, workspaceAlias);
        latestTranslation.CreatedAt = firstTranslation.CreatedAt;
        latestTranslation.UpdatedAt = firstTranslation.UpdatedAt;

        return latestTranslation;
    }
    public async Task<IEnumerable<TranslationModel>> GetTranslationsAsync(int meetingId, string workspaceAlias = "")
    {
        // Unlike the other groups, translations have a list URI but no single-item builder in this
        // section.
        Uri requestUri = workspaceAlias is "" ? BuildMeetingTranslationsRequestUri(meetingId) : BuildWorkspaceMeetingTranslationsRequestUri(workspaceAlias, meetingId);
        dynamic result = await InvokeApiAsync(HttpMethod.Get, requestUri, null);
        return JsonConvert.DeserializeObject<IEnumerable<TranslationModel>>(result.result.ToString());
    }
    #endregion
}
