/*
 * Calls a remote API for summary custom templates, template quotas, meetings and transcripts, each
 * optionally scoped to a workspace. Every method builds a global or a workspace URI depending on
 * whether workspaceAlias is empty. It sends the request through InvokeApiAsync and deserializes
 * the JSON under the response's result field into a model. GetAllMeetings repeats GetMeetingsAsync
 * page by page, and GetLatestTranscriptAsync merges one list entry with its fetched detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using Newtonsoft.Json;
using Flurl;

namespace AlbeMex.Services.ApiService;

public partial class ValvaTorpiService : IValvaTorpiService
{
    #region Update
    public async Task<SummaryCustomTemplateModel> UpdateSummaryCustomTemplateAsync(
        int customTemplateId,
        UpdateSummaryCustomTemplateRequestModel updateSummaryCustomTemplateRequestModel,
        string workspaceAlias = "")
    {
        // Only an exactly empty alias selects the global URI; in both branches the template id is
        // appended as the last path segment.
        Uri requestUri = workspaceAlias == string.Empty ?
            SummaryCustomTemplatesRequestUri.AppendPathSegment(customTemplateId).ToUri() :
            BuildWorkspaceSummaryCustomTemplatesRequestUri(workspaceAlias)
                .AppendPathSegment(customTemplateId).ToUri();

        dynamic response = await InvokeApiAsync(HttpMethod.Put, requestUri, updateSummaryCustomTemplateRequestModel);
        // The dynamic result node is turned back into JSON text with ToString so Newtonsoft can
        // bind it to the typed model.
        return JsonConvert.DeserializeObject<SummaryCustomTemplateModel>(response.result.ToString());
    }

    public async Task<SummaryTemplateQuotaModel> GetSummaryTemplateQuotaAsync(string workspaceAlias = "")
    {
        Uri requestUri = workspaceAlias == string.Empty
            ? SummaryTemplateQuotaRequestUri
            : BuildWorkspaceSummaryTemplateQuotaRequestUri(workspaceAlias);
        dynamic response = await InvokeApiAsync(HttpMethod.Get, requestUri);

        return JsonConvert.DeserializeObject<SummaryTemplateQuotaModel>(response.result.ToString());
    }

    public static Uri BuildWorkspaceSummaryTemplateQuotaRequestUri(string workspaceAlias)
    {
        // The quota endpoint is the workspace custom-templates URI followed by the Quota segment.
        return BuildWorkspaceSummaryCustomTemplatesRequestUri(workspaceAlias)
            .AppendPathSegment(Quota).ToUri();
    }
    #endregion

    #region List
    public IEnumerable<MeetingModel> GetAllMeetings(
        string? startDate = null,
        string? endDate = null,
        List<Status>? excludeStatusList = null,
        string workspaceAlias = "")
    {
        List<MeetingModel> meetings = new List<MeetingModel>();
        // Paging starts at 1, and the first page is fetched before the loop so the loop condition
        // has something to test; .Result blocks the calling thread on each request.
        var page = 1;
        IEnumerable<MeetingModel> newMeetings = GetMeetingsAsync(new MeetingsRequestModel
        {
            Page = page,
            StartDate = startDate,
            EndDate = endDate,
            ExcludeStatusList = excludeStatusList
        }, workspaceAlias).Result;

        // Stops at the first empty page: if pages 1 and 2 hold meetings and page 3 is empty, three
        // requests are sent and two pages are returned.
        while (newMeetings.Any())
        {
            meetings.AddRange(newMeetings);
            newMeetings = GetMeetingsAsync(new MeetingsRequestModel
            {
                Page = ++page,
                StartDate = startDate,
                EndDate = endDate,
                ExcludeStatusList = excludeStatusList
            }, workspaceAlias).Result;
        }

        return meetings;
    }

    public async Task<IEnumerable<MeetingModel>> GetMeetingsAsync(MeetingsRequestModel meetingsRequestModel, string workspaceAlias = "")
    {
        Uri requestUri = workspaceAlias == string.Empty ?
            MeetingsRequestUri :
            BuildWorkspaceMeetingsRequestUri(workspaceAlias);
        dynamic response = await InvokeApiAsync(HttpMethod.Get, BuildUriWithQueryString(requestUri, meetingsRequestModel));

        // The list endpoint nests its items one level deeper, under result.data, unlike the
        // single-item calls.
        return JsonConvert.DeserializeObject<IEnumerable<MeetingModel>>(response.result.data.ToString());
    }

    public async Task<MeetingModel> GetMeetingAsync(int meetingId, string workspaceAlias = "")
    {
        Uri requestUri = workspaceAlias == string.Empty ?
            BuildMeetingRequestUri(meetingId) :
            BuildWorkspaceMeetingRequestUri(workspaceAlias, meetingId);
        dynamic response = await InvokeApiAsync(HttpMethod.Get, requestUri);

        return JsonConvert.DeserializeObject<MeetingModel>(response.result.ToString());
    }

    public async Task<TranscriptModel?> GetLatestTranscriptAsync(int meetingId, string workspaceAlias = "")
    {
        // The first listed transcript is treated as the latest, so this depends on the order
        // GetTranscriptsAsync returns.
        var firstTranscript = (await GetTranscriptsAsync(meetingId, workspaceAlias)).FirstOrDefault();
        if (firstTranscript == null)
        {
            return null;
        }
        
        var firstTranscriptDetail = await GetTranscriptAsync(meetingId, firstTranscript.Id, workspaceAlias);
        
        // The timestamps from the list entry replace whatever the detail response carried.
        firstTranscriptDetail.CreatedAt = firstTranscript.CreatedAt;
        firstTranscriptDetail.UpdatedAt = firstTranscript.UpdatedAt;
        
        return firstTranscriptDetail;
    }
    #endregion
}
