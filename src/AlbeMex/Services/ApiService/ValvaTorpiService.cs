/*
 * Fetches quota, summary roles, summary purposes, summary templates and template recommendations
 * from a remote API with GET requests. Each method picks a request URI, using a fixed account-wide
 * URI when no workspace alias is given and otherwise building one under the workspaces path with
 * Flurl. It then passes the URI to InvokeApiAsync and parses the response's result member into
 * models with Json.NET. The constructor stores its dependencies, creates empty header and cookie
 * maps and builds the change-password URI once.
 */
using Flurl;

using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;

using Newtonsoft;
using Newtonsoft.Json;

namespace AlbeMex.Services.ApiService
{
    public partial class ValvaTorpiService : IValvaTorpiService
    {
        private HttpClient _httpClient;
        private ILocalStorageService localStorageService;
        private AppConfigModel _appConfig;

        private const string V1ApiPath = "/api/v1";
        private const string V2ApiPath = "/api/v2";
        private const string Auth = "auth";
        private const string Info = "info";
        private const string Me = "me";
        private const string Meetings = "meetings";
        private const string Members = "members";
        private const string Pinned = "pinned";
        private const string Quota = "quota";
        private const string Rename = "rename";
        private const string Stream = "stream";
        private const string StreamBidi = "stream-bidi";
        private const string Summaries = "summaries";
        private const string Transcripts = "transcripts";
        private const string Translations = "translations";
        private const string User = "user";

        /// <summary>
        /// Both maps are created empty in the constructor; the fields are readonly, so only their
        /// contents can change.
        /// </summary>
        private readonly Dictionary<string, string> _headers;
        private readonly Dictionary<string, string> _cookies;

        public ValvaTorpiService(HttpClient httpClient, ILocalStorageService localStorageService, AppConfigModel appConfig)
        {
            _httpClient = httpClient;
            this.localStorageService = localStorageService;
            _appConfig = appConfig;

            _headers = [];
            _cookies = [];

            // The change-password URI uses the https scheme, the AccountsApiDomain host and the
            // path /api/v1/auth/change-password.
            ChangePasswordRequestUri = BuildApiUri(
                    App.AppSettings.AccountsApiDomain,
                    V1ApiPath,
                    Auth,
                    "change-password"
                );
        }

        public Uri ChangePasswordRequestUri { get; }

        /// <summary>
        /// UriBuilder with only a scheme and host yields a root URI, and Flurl joins each segment
        /// with a single slash, so the leading slash in V1ApiPath does not produce a double slash.
        /// </summary>
        private static Uri BuildApiUri(string domain, params string[] paths)
        {
            return new UriBuilder("https", domain)
                .Uri
                .AppendPathSegments(paths)
                .ToUri();
        }

        public async Task<QuotaModel> GetQuotaAsync(string workspaceAlias = "")
        {
            // Only an empty string selects the account-wide quota URI; any other alias is appended
            // as a segment, so "team" gives the workspaces URI followed by /team/quota.
            Uri requestUri = workspaceAlias == string.Empty ?
                    QuotaRequestUri :
                    WorkspacesRequestUri.AppendPathSegments(workspaceAlias, Quota).ToUri();
            var responseBody = await InvokeApiAsync(HttpMethod.Get, requestUri);
            // The result member is turned back into text and parsed again into the target model.
            return JsonConvert.DeserializeObject<QuotaModel>(responseBody.result.ToString());
        }

        public async Task<IEnumerable<SummaryRoleModel>> GetSummaryRolesAsync()
        {
            var responseBody = await InvokeApiAsync(HttpMethod.Get, SummaryRolesRequestUri);
            return JsonConvert.DeserializeObject<IEnumerable<SummaryRoleModel>>(responseBody.result.ToString());
        }

        public async Task<IEnumerable<SummaryPurposeModel>> GetSummaryPurposesAsync()
        {
            var responseBody = await InvokeApiAsync(HttpMethod.Get, SummaryPurposesRequestUri);
            return JsonConvert.DeserializeObject<IEnumerable<SummaryPurposeModel>>(responseBody.result.ToString());
        }

        public async Task<IEnumerable<SummaryTemplateModel>> GetSummaryTemplatesAsync(
            SummaryTemplatesRequestModel? summaryTemplatesRequestModel = null,
            string workspaceAlias = ""
        )
        {
            // The base URI depends only on the alias; the query string is added in the next step.
            Uri requestUri = workspaceAlias == string.Empty ? SummaryTemplatesRequestUri : BuildWorkspaceSummaryTemplatesRequestUri(workspaceAlias);
            // A query string built from the request model is appended only when a model is
            // supplied; with null, the base URI is used unchanged.
            requestUri = summaryTemplatesRequestModel == null
                ? requestUri
                : BuildUriWithQueryString<SummaryTemplatesRequestModel>(
                    requestUri,
                    summaryTemplatesRequestModel
                );
            var responseBody = await InvokeApiAsync(HttpMethod.Get, requestUri);

            return JsonConvert.DeserializeObject<IEnumerable<SummaryTemplateModel>>(responseBody.result.ToString());
        }

        /// <summary>
        /// Static, so the URI can be built without an instance; alias "team" gives the workspaces
        /// URI followed by /team/summary-templates.
        /// </summary>
        public static Uri BuildWorkspaceSummaryTemplatesRequestUri(string workspaceAlias)
        {
            return WorkspacesRequestUri.AppendPathSegments(workspaceAlias, "summary-templates").ToUri();
        }

        public async Task<IEnumerable<SummaryTemplateRecommendationModel>> GetSummaryTemplateRecommendationsAsync(string workspaceAlias = "")
        {
            // The alias is handled the same way as in GetSummaryTemplatesAsync, but this method
            // takes no query model.
            Uri requestUri = workspaceAlias == string.Empty ? SummaryTemplatesRecommendationsRequestUri : BuildWorkspaceSummaryTemplatesRecommendationsRequestUri(workspaceAlias);
            var responseBody = await InvokeApiAsync(HttpMethod.Get, requestUri);

            return JsonConvert.DeserializeObject<IEnumerable<SummaryTemplateRecommendationModel>>(responseBody.result.ToString());
        }

        public static Uri BuildWorkspaceSummaryTemplatesRecommendationsRequestUri(string workspaceAlias)
        {
            // This extends the workspace templates URI, so both URIs share the
            // /{alias}/summary-templates prefix and differ only in the final recommendations
            // segment.
            return BuildWorkspaceSummaryTemplatesRequestUri(workspaceAlias)
                            .AppendPathSegment("recommendations")
                            .ToUri();
        }
    }
}
