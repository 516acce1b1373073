/*
 * Wraps account and workspace endpoints of a remote API. Each method builds a request URI by
 * appending path segments to a shared base URI, sends it through InvokeApiAsync, and turns the
 * dynamic reply into a typed model with Newtonsoft.Json. Most methods read the reply's result
 * property; logout deserializes the whole reply instead.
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
    public async Task<EligibilitiesModel> CheckoutEligibilitiesAsync()
    {
        var response = await InvokeApiAsync(HttpMethod.Get, WorkspacesRequestUri.AppendPathSegment("eligibilities").ToUri());
        return JsonConvert.DeserializeObject<EligibilitiesModel>(response.result.ToString())!;
    }
    
    public async Task<ResponseModel> UserLogoutAsync()
    {
        // The refresh token from local storage is put into the cookie before the logout post is
        // sent, so it has to come first.
        SetCookie("refresh_token", localStorageService.Data.RefreshToken);
        var response = await InvokeApiAsync(HttpMethod.Post, UserLogoutRequestUri);
        return JsonConvert.DeserializeObject<ResponseModel>(response.ToString())!;
    }
    
    public async Task<int> GetWorkspaceMemberCountAsync(string workspaceAlias)
    {
        var totalMembers = 0;
        var response = await InvokeApiAsync(HttpMethod.Get, WorkspacesRequestUri.AppendPathSegments(workspaceAlias, Members, "count").ToUri());
        // TryParse leaves zero when the value does not parse: "12" returns 12, while "abc" returns
        // 0.
        int.TryParse(response.result.total_members.ToString(), out totalMembers);
        return totalMembers;
    }

    public async Task<UserSubscriptionModel> GetUserSubscriptionAsync(string uuid = Me)
    {
        // The query string is built from a new, default UserSubscriptionRequestModel, and uuid
        // falls back to Me.
        var response = await InvokeApiAsync(HttpMethod.Get, BuildUriWithQueryString(V2UserRequestUri
                .AppendPathSegments(uuid, "subscription").ToUri(), new UserSubscriptionRequestModel()));
        return JsonConvert.DeserializeObject<UserSubscriptionModel>(response.result.ToString())!;
    }

    public async Task<UserLoginModel> UserLoginAsync(UserLoginRequestModel userLoginRequestModel)
    {
        var response = await InvokeApiAsync(HttpMethod.Post, UserLoginRequestUri, userLoginRequestModel);
        return JsonConvert.DeserializeObject<UserLoginModel>(response.result.ToString())!;
    }

    public async Task<WorkspaceModel> GetWorkspaceAsync(string workspaceAlias)
    {
        // The path ends in Members and Me, so the reply describes the caller's own membership in
        // that workspace.
        var response = await InvokeApiAsync(HttpMethod.Get, WorkspacesRequestUri.AppendPathSegments(workspaceAlias, Members, Me).ToUri());
        return JsonConvert.DeserializeObject<WorkspaceModel>(response.result.ToString())!;
    }
}
