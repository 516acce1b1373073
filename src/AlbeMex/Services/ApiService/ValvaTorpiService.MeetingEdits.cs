/*
 * Builds request URIs for meeting edits and calls a shared API helper to fetch and create
 * translations, rename a meeting, make a meeting public and replace a transcript. Each async
 * method picks between a plain meeting route and a workspace-scoped route by testing whether the
 * workspace alias equals the empty string. It then passes the URI, an HTTP verb and an optional
 * body to InvokeApiAsync and deserializes the reply with Newtonsoft.Json. The static Build methods
 * combine the class's MeetingsRequestUri and WorkspacesRequestUri bases with its shared segment
 * constants.
 */
using Flurl;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using Newtonsoft.Json;

namespace AlbeMex.Services.ApiService;

public partial class ValvaTorpiService : IValvaTorpiService
{
    public async Task<TranslationModel> GetTranslationAsync(int meetingId, int translationId, string workspaceAlias = "")
    {
        // Only an exact empty string selects the meeting route; a null alias does not equal
        // string.Empty, so it goes to the workspace builder.
        var request = workspaceAlias == string.Empty
            ? BuildMeetingTranslationRequestUri(meetingId, translationId)
            : BuildWorkspaceMeetingTranslationRequestUri(workspaceAlias, meetingId, translationId);

        // A GET sends no body, so null is passed as the payload.
        var response = await InvokeApiAsync(HttpMethod.Get, request, null);
        
        // Only the result member of the response is deserialized, so its string form must be JSON
        // that fits a TranslationModel.
        return JsonConvert.DeserializeObject<TranslationModel>(response.result.ToString());
    }

    public static Uri BuildMeetingTranslationRequestUri(int meetingId, int translationId)
    {
        // The segments are appended in argument order. For example, meetingId 7 and translationId
        // 3 give the meetings base followed by 7, the Translations segment and 3.
        return MeetingsRequestUri
            .AppendPathSegments(meetingId, Translations, translationId)
            .ToUri();
    }
    
    public static Uri BuildWorkspaceMeetingTranslationRequestUri(string workspaceAlias, int meetingId, int translationId)
    {
        // The workspace route nests the whole meeting path under the alias, so the alias is the
        // first segment after the workspaces base.
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId, Translations, translationId)
            .ToUri();
    }

    public async Task<MeetingModel> RenameMeetingAsync(int meetingId, RenameMeetingRequestModel renameMeetingRequestModel, string workspaceAlias = "")
    {
        var request = workspaceAlias == string.Empty
            ? BuildMeetingRenameRequestUri(meetingId)
            : BuildWorkspaceMeetingRenameRequestUri(workspaceAlias, meetingId);

        // The rename model goes out as the body of a PATCH to the rename endpoint.
        var response = await InvokeApiAsync(HttpMethod.Patch, request, renameMeetingRequestModel);
        
        return JsonConvert.DeserializeObject<MeetingModel>(response.result.ToString());
    }
    
    public static Uri BuildMeetingRenameRequestUri(int meetingId)
    {
        return MeetingsRequestUri
            .AppendPathSegments(meetingId, Rename)
            .ToUri();
    }
    
    public static Uri BuildWorkspaceMeetingRenameRequestUri(string workspaceAlias, int meetingId)
    {
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId, Rename)
            .ToUri();
    }
    
    public async Task<MeetingModel> PublicMeetingAsync(int meetingId, PublicMeetingRequestModel publicMeetingRequestModel)
    {
        // This method has no workspace variant. It builds its URI inline with a literal public
        // segment instead of through a Build helper.
        var response = await InvokeApiAsync(HttpMethod.Patch, MeetingsRequestUri.AppendPathSegments(meetingId, "public").ToUri(), publicMeetingRequestModel);
        
        return JsonConvert.DeserializeObject<MeetingModel>(response.result.ToString());
    }

    public async Task<ResponseModel> ModifyTranscriptAsync(int meetingId, int transcriptId,
        ModifyTranscriptRequestModel modifyTranscriptRequestModel, string workspaceAlias = "")
    {
        var request = workspaceAlias == string.Empty
            ? BuildMeetingTranscriptRequestUri(meetingId,  transcriptId)
            : BuildWorkspaceMeetingTranscriptRequestUri(workspaceAlias, meetingId, transcriptId);

        var response = await InvokeApiAsync(HttpMethod.Put, request, modifyTranscriptRequestModel);
        
        // Unlike the other methods, this one serializes the whole response object, not just its
        // result, back to JSON and reads it as a ResponseModel.
        return JsonConvert.DeserializeObject<ResponseModel>(JsonConvert.SerializeObject(response));
    }

    public static Uri BuildMeetingTranscriptRequestUri(int meetingId, int transcriptId)
    {
        return MeetingsRequestUri
            .AppendPathSegments(meetingId, Transcripts, transcriptId)
            .ToUri();
    }
    
    public static Uri BuildWorkspaceMeetingTranscriptRequestUri(string workspaceAlias, int meetingId, int transcriptId)
    {
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId, Transcripts, transcriptId)
            .ToUri();
    }

    public async Task<TranslationModel> CreateTranslationAsync(int meetingId, CreateTranslationRequestModel createTranslationRequestModel, string workspaceAlias = "")
    {
        var request = workspaceAlias == string.Empty
            ? BuildMeetingTranslationsRequestUri(meetingId)
            : BuildWorkspaceMeetingTranslationsRequestUri(workspaceAlias, meetingId);

        // A POST to the translations collection, with no translation id in the path, creates a new
        // translation.
        var response = await InvokeApiAsync(HttpMethod.Post, request, createTranslationRequestModel);
        
        return JsonConvert.DeserializeObject<TranslationModel>(response.result.ToString());
    }
    
    public static Uri BuildMeetingTranslationsRequestUri(int meetingId)
    {
        return MeetingsRequestUri
            .AppendPathSegments(meetingId, Translations)
            .ToUri();
    }
    
    public static Uri BuildWorkspaceMeetingTranslationsRequestUri(string workspaceAlias, int meetingId)
    {
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId, Translations)
            .ToUri();
    }
}
