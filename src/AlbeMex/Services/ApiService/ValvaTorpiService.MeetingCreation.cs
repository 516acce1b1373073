/*
 * Wraps the meeting-related API calls: each async method picks a request URI, sends it through
 * InvokeApiAsync, and turns the JSON reply into a model with Newtonsoft.Json. Methods that take a
 * workspaceAlias choose between a top-level meetings route and a route scoped to a workspace. The
 * static Build* helpers put those routes together with Flurl, adding path segments to the shared
 * MeetingsRequestUri and WorkspacesRequestUri bases. Only an alias exactly equal to the empty
 * string selects the top-level route, so a null alias takes the workspace branch.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using Newtonsoft.Json;

namespace AlbeMex.Services.ApiService;

public partial class ValvaTorpiService : IValvaTorpiService
{
    /// <summary>
    ///     Create Summary API - Meetings
    /// </summary>
    /// <param name="createSummaryRequestModel"></param>
    /// <param name="meetingId"></param>
    /// <param name="workspaceAlias"></param>
    /// <returns></returns>
    public async Task<SummaryModel?> CreateSummaryAsync(int meetingId,
        CreateSummaryRequestModel createSummaryRequestModel, string workspaceAlias = "")
    {
        // The default "" sends the request to meetings/{id}/summaries, and any other alias is
        // added in front of that path under the workspaces base.
        var apiRequestUri = workspaceAlias == string.Empty
            ? BuildMeetingSummariesRequestUri(meetingId)
            : BuildWorkspaceMeetingSummariesRequestUri(workspaceAlias, meetingId);
        var result =
            await InvokeApiAsync(HttpMethod.Post, apiRequestUri, createSummaryRequestModel);

        // Only the inner result member of the response is parsed, so any wrapper fields around the
        // payload are dropped.
        return JsonConvert.DeserializeObject<SummaryModel>(result.result.ToString());
    }
    
    public static Uri BuildMeetingSummariesRequestUri(int meetingId)
    {
        // For meetingId 42, the segments 42 and then the Summaries constant are added to the
        // meetings base URI, in that order.
        return MeetingsRequestUri
            .AppendPathSegments(meetingId, Summaries)
            .ToUri();
    }

    public static Uri BuildWorkspaceMeetingSummariesRequestUri(string workspaceAlias, int meetingId)
    {
        // The workspace route repeats the top-level path with the alias and the Meetings segment
        // placed in front of the id.
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId, Summaries)
            .ToUri();
    }

    /// <summary>
    ///     Delete Meeting API.
    /// </summary>
    /// <param name="meetingId"></param>
    /// <param name="workspaceAlias"></param>
    /// <returns></returns>
    public async Task<ResponseModel?> DeleteMeetingAsync(int meetingId, string workspaceAlias = "")
    {
        var apiRequestUri = workspaceAlias == string.Empty
            ? BuildMeetingRequestUri(meetingId)
            : BuildWorkspaceMeetingRequestUri(workspaceAlias, meetingId);
        // DELETE sends no body, so null is passed where the other calls pass a request model.
        var result =
            await InvokeApiAsync(HttpMethod.Delete, apiRequestUri, null);

        // Unlike the other calls, this one parses the whole value returned by InvokeApiAsync
        // rather than its inner result member.
        return JsonConvert.DeserializeObject<ResponseModel>(result.ToString());
    }
    
    public static Uri BuildMeetingRequestUri(int meetingId)
    {
        // For meetingId 7, the meetings base gets a single segment 7, which addresses that one
        // meeting.
        return MeetingsRequestUri
            .AppendPathSegment(meetingId)
            .ToUri();
    }

    public static Uri BuildWorkspaceMeetingRequestUri(string workspaceAlias, int meetingId)
    {
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId)
            .ToUri();
    }

    /// <summary>
    ///     Translate Text API.
    /// </summary>
    /// <param name="translateTextRequestModel"></param>
    /// <returns></returns>
    public async Task<string?> TranslateTextAsync(TranslateTextRequestModel translateTextRequestModel)
    {
        // Translation has no workspace variant and always posts to the fixed
        // TranslateTextRequestUri.
        var result = await InvokeApiAsync(HttpMethod.Post, TranslateTextRequestUri, translateTextRequestModel);
        // Only the Text property of the parsed model is returned to the caller.
        return JsonConvert.DeserializeObject<TranslateTextModel>(result.result.ToString()).Text;
    }

    /// <summary>
    ///     Create Meeting API.
    /// </summary>
    /// <param name="createMeetingRequestModel"></param>
    /// <param name="workspaceAlias"></param>
    /// <returns></returns>
    public async Task<MeetingModel?> CreateMeetingAsync(CreateMeetingRequestModel createMeetingRequestModel,
        string workspaceAlias = "")
    {
        // Creating a meeting needs no id segment, so the top-level case uses the meetings base URI
        // exactly as it is.
        var apiRequestUri = workspaceAlias == string.Empty
            ? MeetingsRequestUri
            : BuildWorkspaceMeetingsRequestUri(workspaceAlias);
        var result =
            await InvokeApiAsync(HttpMethod.Post, apiRequestUri, createMeetingRequestModel);

        return JsonConvert.DeserializeObject<MeetingModel>(result.result.ToString());
    }
    
    public static Uri BuildWorkspaceMeetingsRequestUri(string workspaceAlias)
    {
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings)
            .ToUri();
    }

    /// <summary>
    ///     Create Stream Meeting API.
    /// </summary>
    /// <param name="createStreamMeetingRequestModel"></param>
    /// <param name="meetingId"></param>
    /// <param name="workspaceAlias"></param>
    /// <returns></returns>
    public async Task<StreamMeetingModel?> CreateStreamMeetingAsync(int meetingId,
        CreateStreamMeetingRequestModel createStreamMeetingRequestModel, string workspaceAlias = "")
    {
        // The stream route adds two more segments, Transcripts and then Stream, after the meeting
        // id.
        var apiRequestUri = workspaceAlias == string.Empty
            ? BuildStreamMeetingRequestUri(meetingId)
            : BuildWorkspaceStreamMeetingRequestUri(workspaceAlias, meetingId);
        var result = await InvokeApiAsync(HttpMethod.Post, apiRequestUri, createStreamMeetingRequestModel);

        return JsonConvert.DeserializeObject<StreamMeetingModel>(result.result.ToString());
    }
    
    public static Uri BuildStreamMeetingRequestUri(int meetingId)
    {
        // For meetingId 5, the segments added in order are 5, Transcripts and Stream.
        return MeetingsRequestUri
            .AppendPathSegments(meetingId, Transcripts, Stream)
            .ToUri();
    }

    public static Uri BuildWorkspaceStreamMeetingRequestUri(string workspaceAlias, int meetingId)
    {
        // This mirrors the top-level stream path with the workspace alias and the Meetings segment
        // placed in front of it.
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId, Transcripts, Stream)
            .ToUri();
    }
}
