/*
 * Gives the API service its calls for documents, short links, user data, the app version,
 * workspaces and meeting transcripts. Each method builds a request URI, passes it to the shared
 * InvokeApiAsync and turns the response into a typed model with Newtonsoft.Json. The URI comes
 * from a fixed request URI, a query string built from a request model, or path segments appended
 * with Flurl.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Flurl;
using AlbeMex.Config;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using AlbeMex.Utils;
using Newtonsoft.Json;

namespace AlbeMex.Services.ApiService;

public partial class ValvaTorpiService: IValvaTorpiService
{
    public async Task<byte[]> GetBlobOfDownloadDocumentAsync(DownloadDocumentRequestModel downloadDocumentRequestModel)
    {
        // The request model's values are sent as the query string of the GET.
        var bytes = await InvokeApiAsync(HttpMethod.Get, BuildUriWithQueryString(DownloadDocumentRequestUri, downloadDocumentRequestModel));
        return bytes;
    }

    public async Task<Uri> GetReurlAsync(ReurlRequestModel reurlRequestModel)
    {
        var r = await InvokeApiAsync(HttpMethod.Post, ReurlRequestUri, reurlRequestModel);
        var reurlModel = JsonConvert.DeserializeObject<ReurlModel>(r.ToString());
        // Port -1 makes UriBuilder use the scheme's default port, so only https, the configured
        // domain and the returned ShortnessName as path remain; a null model throws here.
        return new UriBuilder("https", App.AppSettings.ShortUrlDomain, -1,  reurlModel!.ShortnessName).Uri;
    }

    public async Task<UserInfoModel> GetUserInfoAsync(string uuid = "me")
    {
        var r = await InvokeApiAsync(HttpMethod.Get, BuildUserInfoRequestUri(uuid));
        // Here the payload is read from the response's result member, while GetReurlAsync and
        // GetAppVersionAsync deserialize the whole response.
        return JsonConvert.DeserializeObject<UserInfoModel>(r.result.ToString());
    }

    public async Task<AppVersionModel> GetAppVersionAsync()
    {
        var appVersionRequestModel = new AppVersionRequestModel();
        // In Ixveto mode Platform is never set, so the request carries the model's default.
        if (App.AppSettings.Mode != DeviceMode.Ixveto)
        {
            if (_appConfig.IsMacOs)
            {
                appVersionRequestModel.Platform = "macos";
            }
            else
            {
                appVersionRequestModel.Platform = "windows";
            }
        }
        var r = await InvokeApiAsync(HttpMethod.Get, BuildUriWithQueryString(AppVersionRequestUri, appVersionRequestModel));
        return JsonConvert.DeserializeObject<AppVersionModel>(r.ToString());
    }

    public async Task<WorkspacesModel> GetWorkspacesAsync()
    {
        var r = await InvokeApiAsync(HttpMethod.Get, WorkspacesRequestUri);
        return JsonConvert.DeserializeObject<WorkspacesModel>(r.result.ToString());
    }

    /// <summary>
    /// For meetingId 42 the path gains the segments 42 and then Transcripts.
    /// </summary>
    public static Uri BuildMeetingTranscriptsRequestUri(int meetingId) =>
        MeetingsRequestUri
            .AppendPathSegments(meetingId,Transcripts)
            .ToUri();

    public static Uri BuildWorkspaceMeetingTranscriptsRequestUri(string workspaceAlias, int meetingId) =>
        WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, Meetings, meetingId, Transcripts)
            .ToUri();

    public async Task<UserModel> GetUserAsync(string uuid = "me")
    {
        // The uuid becomes a path segment; with no argument, "me" is sent.
        return JsonConvert.DeserializeObject<UserModel>((await InvokeApiAsync(HttpMethod.Get, V1UserRequestUri.AppendPathSegment(uuid).ToUri())).result.ToString());
    }
}
