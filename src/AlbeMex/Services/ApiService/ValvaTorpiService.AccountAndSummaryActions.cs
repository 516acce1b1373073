/*
 * Wraps account, coupon, news, workspace-feature and meeting-summary endpoints as async calls.
 * Each method builds a request URI with Flurl path segments or a query string, sends it through
 * InvokeApiAsync with a fixed HTTP verb and an optional body model, and deserializes the reply
 * with Newtonsoft.Json. Some methods parse only the response's result member and others parse the
 * whole response text, so each return model must match the part it is given. The summary methods
 * choose between a plain meeting route and a workspace-scoped route based on the workspace alias.
 */
using Flurl;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace AlbeMex.Services.ApiService
{
    public partial class ValvaTorpiService : IValvaTorpiService
    {
        /// <summary>
        /// ワークスペース機能のフラグを取得
        /// </summary>
        /// <param name="workspaceAlias">ワークスペースエイリアス</param>
        /// <returns>ワークスペース機能のフラグ</returns>
        public async Task<WorkspaceFeatureToggleModel> GetWorkspaceFeatureTogglesAsync(string workspaceAlias)
        {
            // GETs WorkspacesRequestUri followed by the alias and a "features" segment.
            var response = await InvokeApiAsync(
                httpMethod: HttpMethod.Get,
                url: WorkspacesRequestUri.AppendPathSegments(workspaceAlias, "features").ToUri()
            );

            // Only response.result is deserialized, so the toggle model maps the inner payload
            // rather than the outer envelope.
            return JsonConvert.DeserializeObject<WorkspaceFeatureToggleModel>(response.result.ToString());
        }

        /// <summary>
        /// クーポン受領
        /// </summary>
        /// <param name="couponNo">クーポン番号</param>
        /// <returns>クーポン情報</returns>
        public async Task<CouponReceiveModel> CreateCouponReceiveAsync(string couponNo)
        {
            // POSTs the coupon number wrapped in a request model as the body.
            var response = await InvokeApiAsync(
                httpMethod: HttpMethod.Post,
                url: CouponReceiveRequestUri,
                body: new CouponReceiveRequestModel()
                {
                    CouponNo = couponNo
                }
            );

            // Unlike the feature and news calls, this deserializes the entire response text, so
            // CouponReceiveModel has to describe the outer response shape.
            return JsonConvert.DeserializeObject<CouponReceiveModel>(response.ToString());
        }

        public async Task<NewsModel> GetNewsAsync(NewsRequestModel newsRequestModel)
        {
            // BuildUriWithQueryString turns the request model into query parameters on
            // NewsRequestUri.
            var response = await InvokeApiAsync(
                httpMethod: HttpMethod.Get,
                url: BuildUriWithQueryString(NewsRequestUri, newsRequestModel)
            );

            return JsonConvert.DeserializeObject<NewsModel>(response.result.ToString());
        }

        /// <summary>
        /// ユーザー情報の変更
        /// </summary>
        /// <param name="userInfoRequestModel"></param>
        /// <returns>変更の結果</returns>
        public async Task<ResponseModel> ModifyUserInfoAsync(UserInfoRequestModel userInfoRequestModel, string uuid = "me")
        {
            // PUTs the model to the user info URI; with the default uuid the call targets the "me"
            // path.
            var response = await InvokeApiAsync(
                httpMethod: HttpMethod.Put,
                url: BuildUserInfoRequestUri(uuid),
                body: userInfoRequestModel
            );

            // The whole response, not response.result, is parsed into ResponseModel.
            return JsonConvert.DeserializeObject<ResponseModel>(response.ToString());
        }

        /// <summary>
        /// Appends the uuid and then the Info segment, so the default uuid "me" yields
        /// V1UserRequestUri/me/ followed by the Info value.
        /// </summary>
        public static Uri BuildUserInfoRequestUri(string uuid) => V1UserRequestUri.AppendPathSegments(uuid, Info).ToUri();

        public async Task<SummaryModel> RetrySummaryAsync(int meetingId, int summaryId, string workspaceAlias = "")
        {
            // Only an exact empty string picks the meeting route; null is not equal to
            // string.Empty and goes to the workspace builder. For example, alias "" with meeting 5
            // and summary 9 gives MeetingsRequestUri/5/Summaries/9, while alias "abc" gives
            // WorkspacesRequestUri/abc/Meetings/5/Summaries/9.
            var url = workspaceAlias == string.Empty ? BuildMeetingSummaryRequestUri(meetingId, summaryId) : BuildWorkspaceMeetingSummaryRequestUri(workspaceAlias, meetingId, summaryId);
            // Sends a PUT with no body; the retry is identified entirely by the URI.
            var response = await InvokeApiAsync(
                httpMethod: HttpMethod.Put,
                url: url
            );

            return JsonConvert.DeserializeObject<SummaryModel>(response.result.ToString());
        }

        /// <summary>
        /// 会議ID、サマリーID を含んだURIを構築
        /// </summary>
        /// <param name="meetingId"></param>
        /// <param name="summaryId"></param>
        /// <returns>URI</returns>
        public static Uri BuildMeetingSummaryRequestUri(int meetingId, int summaryId) => MeetingsRequestUri.AppendPathSegments(meetingId, Summaries, summaryId).ToUri();

        /// <summary>
        /// ワークスペースエイリアス、会議ID、サマリーID を含んだURIを構築
        /// </summary>
        /// <param name="meetingId"></param>
        /// <param name="summaryId"></param>
        /// <param name="workspaceAlias"></param>
        /// <returns>URI</returns>
        public static Uri BuildWorkspaceMeetingSummaryRequestUri(string workspaceAlias, int meetingId, int summaryId) => WorkspacesRequestUri.AppendPathSegments(workspaceAlias, Meetings, meetingId, Summaries, summaryId).ToUri();

        ///<inheritdoc/>
        public async Task ToggleIsPinnedOfSummaryAsync(int meetingId, int summaryId, bool isPinned, string workspaceAlias = "")
        {
            // Uses the same empty-string rule as RetrySummaryAsync, with a Pinned segment after
            // the summary id.
            var url = workspaceAlias == string.Empty ? BuildMeetingSummaryPinnedRequestUri(meetingId, summaryId) : BuildWorkspaceMeetingSummaryPinnedRequestUri(workspaceAlias, meetingId, summaryId);
            // PATCHes the new pinned flag; the response is not read, so the method returns
            // nothing.
            await InvokeApiAsync(
                httpMethod: HttpMethod.Patch,
                url: url,
                body: new ToggleIsPinnedOfSummaryRequestModel()
                {
                    IsPinned = isPinned
                }
            );
        }

        /// <summary>
        /// 会議ID、サマリーID を含んだピン留めAPIのURIを構築
        /// </summary>
        /// <param name="meetingId"></param>
        /// <param name="summaryId"></param>
        /// <returns></returns>
        public static Uri BuildMeetingSummaryPinnedRequestUri(int meetingId, int summaryId) => MeetingsRequestUri.AppendPathSegments(meetingId, Summaries, summaryId, Pinned).ToUri();

        /// <summary>
        /// ワークスペースエイリアス、会議ID、サマリーID を含んだピン留めAPIのURIを構築
        /// </summary>
        /// <param name="workspaceAlias"></param>
        /// <param name="meetingId"></param>
        /// <param name="summaryId"></param>
        /// <returns></returns>
        public static Uri BuildWorkspaceMeetingSummaryPinnedRequestUri(string workspaceAlias, int meetingId, int summaryId) => WorkspacesRequestUri.AppendPathSegments(workspaceAlias, Meetings, meetingId, Summaries, summaryId, Pinned).ToUri();
        /// <summary>
        /// Sends a DELETE to the image URI built for the uuid, which defaults to "me".
        /// </summary>
        public async Task<ResponseModel> DeleteUserInfoImageAsync(string uuid = "me")
        {
            var response = await InvokeApiAsync(
                httpMethod: HttpMethod.Delete,
                url: BuildUserInfoImageRequestUri(uuid)
            );

            // The full response text is deserialized into ResponseModel.
            return JsonConvert.DeserializeObject<ResponseModel>(response.ToString());
        }
    }
}
