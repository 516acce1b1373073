/*
 * Wraps meeting-transcript and file-upload calls to the remote API: each public method picks a
 * target address, sends the request model through InvokeApiAsync with a fitting HTTP verb, and
 * deserializes the JSON reply into a typed model. Most methods deserialize only the reply's
 * "result" member; IncreaseMeetingDurationAsync deserializes the whole reply instead.
 * Transcript-related methods take an optional workspace alias that switches between a
 * meeting-level route and a workspace-scoped route, both built by the static Build helpers.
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
    /// <summary>
    /// 会议火墨服务端 Api 微服务
    /// </summary>
    public partial class ValvaTorpiService : IValvaTorpiService
    {

        /// <summary>
        /// 创建流式会议请求
        /// </summary>
        /// <param name="meetingId">会议ID</param>
        /// <param name="createStreamMeetingBidiRequestModel">新建流式会议转写请求类</param>
        /// <param name="workspaceAlias">工作空间别名</param>
        /// <returns>查询响应</returns>
        public async Task<StreamMeetingModel> CreateStreamMeetingBidiAsync(int meetingId, CreateStreamMeetingBidiRequestModel createStreamMeetingBidiRequestModel, string workspaceAlias = "")
        {
            // Only an exactly empty alias (the default) selects the plain meeting route; any other
            // value, including null since null is not equal to string.Empty, takes the workspace
            // route.
            var url = workspaceAlias == string.Empty ? BuildStreamMeetingBidiRequestUri(meetingId) : BuildWorkspaceStreamMeetingBidiRequestUri(workspaceAlias, meetingId);
            // The reply is handled as dynamic, so a missing "result" member surfaces at run time
            // rather than compile time.
            dynamic resultObject = await InvokeApiAsync(HttpMethod.Post, url, createStreamMeetingBidiRequestModel);
            // The "result" subtree is turned back into JSON text and deserialized, so only that
            // part of the reply reaches StreamMeetingModel.
            return JsonConvert.DeserializeObject<StreamMeetingModel>(resultObject.result.ToString());
        }


        /// <summary>
        /// 根据当前主题构建会议服务地址
        /// </summary>
        /// <param name="meetingId">会议ID</param>
        /// <returns>服务地址</returns>
        public static Uri BuildStreamMeetingBidiRequestUri(int meetingId)
        {
            // For meetingId 42 the path becomes MeetingsRequestUri followed by "/42/", then the
            // Transcripts and StreamBidi segments, in that order.
            return ValvaTorpiService.MeetingsRequestUri.AppendPathSegments(meetingId, Transcripts, StreamBidi).ToUri();
        }

        /// <summary>
        /// 根据当前主题与工作空间构建会议服务地址
        /// </summary>
        /// <param name="workspaceAlias">工作空间别名</param>
        /// <param name="meetingId">会议ID</param>
        /// <returns>服务地址</returns>
        public static Uri BuildWorkspaceStreamMeetingBidiRequestUri(string workspaceAlias, int meetingId)
        {
            // The alias comes first, then the Meetings segment and the meeting id, so the same
            // transcript stream route is nested under one workspace.
            return ValvaTorpiService.WorkspacesRequestUri.AppendPathSegments(workspaceAlias, Meetings, meetingId, Transcripts, StreamBidi).ToUri();
        }

        /// <summary>
        /// 更新会议预计时长
        /// </summary>
        /// <param name="meetingId">会议ID</param>
        /// <param name="increaseMeetingDurationRequestModel">会议更新时长请求模型</param>
        /// <returns>查询响应</returns>
        public async Task<ResponseModel> IncreaseMeetingDurationAsync(int meetingId, IncreaseMeetingDurationRequestModel increaseMeetingDurationRequestModel)
        {
            // For meetingId 42 this PATCHes MeetingsRequestUri plus "/42/increase-duration"; there
            // is no workspace variant of this route.
            dynamic resultObject = await InvokeApiAsync(HttpMethod.Patch, ValvaTorpiService.MeetingsRequestUri.AppendPathSegments(meetingId, "increase-duration").ToUri(), increaseMeetingDurationRequestModel);
            // Unlike the other methods, the entire reply rather than its "result" member is mapped
            // onto ResponseModel.
            return JsonConvert.DeserializeObject<ResponseModel>(resultObject.ToString());
        }

        /// <summary>
        /// 手工变更转写结果
        /// </summary>
        /// <param name="meetingId">会议ID</param>
        /// <param name="modifyTranscriptRequestModel">修改转写请求模型</param>
        /// <param name="workspaceAlias">工作空间别名</param>
        /// <returns>查询响应</returns>
        public async Task<TranscriptModel> HandwriteTranscriptAsync(int meetingId, ModifyTranscriptRequestModel modifyTranscriptRequestModel, string workspaceAlias = "")
        {
            // Shares its route selection with CreateTranscriptAsync; the two differ only by verb,
            // PUT here versus POST there.
            var url = workspaceAlias == string.Empty ? BuildMeetingTranscriptsRequestUri(meetingId) : BuildWorkspaceMeetingTranscriptsRequestUri(workspaceAlias, meetingId);
            dynamic resultObject = await InvokeApiAsync(HttpMethod.Put, url, modifyTranscriptRequestModel);
            // The "result" member of the reply is read as the updated transcript.
            return JsonConvert.DeserializeObject<TranscriptModel>(resultObject.result.ToString());
        }

        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="createFilesRequestModel">创建文件请求模型</param>
        /// <returns>查询响应</returns>
        public async Task<FilesModel> CreateFilesAsync(CreateFilesRequestModel createFilesRequestModel)
        {
            // Files are created at the collection address itself, with no id segment and no
            // workspace variant.
            dynamic resultObject = await InvokeApiAsync(HttpMethod.Post, ValvaTorpiService.FilesRequestUri, createFilesRequestModel);
            return JsonConvert.DeserializeObject<FilesModel>(resultObject.result.ToString());
        }

        /// <summary>
        /// 完成上传文件
        /// </summary>
        /// <param name="fileId">文件ID</param>
        /// <param name="completeFilesRequestModel">完成上传文件请求模型</param>
        /// <returns>查询响应</returns>
        public async Task<CompleteModel> CompleteFilesAsync(int fileId, CompleteFilesRequestModel completeFilesRequestModel)
        {
            // For fileId 7 this PATCHes FilesRequestUri plus "/7/complete".
            dynamic resultObject = await InvokeApiAsync(HttpMethod.Patch, ValvaTorpiService.FilesRequestUri.AppendPathSegments(fileId, "complete").ToUri(), completeFilesRequestModel);
            // The "result" member holds the completion details mapped onto CompleteModel.
            return JsonConvert.DeserializeObject<CompleteModel>(resultObject.result.ToString());
        }

        /// <summary>
        /// 创建文本转写
        /// </summary>
        /// <param name="meetingId">会议ID</param>
        /// <param name="createTranscriptRequestModel">创建文本转写请求模型</param>
        /// <param name="workspaceAlias">工作空间别名</param>
        /// <returns>查询响应</returns>
        public async Task<TranscriptModel> CreateTranscriptAsync(int meetingId, CreateTranscriptRequestModel createTranscriptRequestModel, string workspaceAlias = "")
        {
            // An empty alias targets the meeting's transcript collection; any other alias targets
            // the workspace-scoped one.
            var url = workspaceAlias == string.Empty ? BuildMeetingTranscriptsRequestUri(meetingId) : BuildWorkspaceMeetingTranscriptsRequestUri(workspaceAlias, meetingId);
            dynamic resultObject = await InvokeApiAsync(HttpMethod.Post, url, createTranscriptRequestModel);
            // The new transcript is read from the reply's "result" member.
            return JsonConvert.DeserializeObject<TranscriptModel>(resultObject.result.ToString());
        }
    }
}
