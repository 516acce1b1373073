/*
 * Builds fixed endpoint URIs for the ink and accounts hosts and sends every API call through one
 * shared HttpClient, whose default headers carry a Cookie header. InvokeApiAsync is the main path.
 * Under a lock on the header dictionary, it writes the access-token cookie, copies the headers
 * onto the client and starts the request. On a 401 it refreshes the token once and retries. Failed
 * responses become HttpRequestException with the body as message, download-document responses come
 * back as bytes, and others come back as parsed JSON. ToQueryString turns request models into
 * query strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Flurl;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Net.Http.Headers;
using AlbeMex.Models;

namespace AlbeMex.Services.ApiService;

public partial class ValvaTorpiService : IValvaTorpiService
{
    /// <summary>
    /// Static initializers run once, when the type is first used, so these URIs keep the domains
    /// App.AppSettings held at that moment.
    /// </summary>
    public static Uri QuotaRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "quota");

    /// <summary>
    /// The refresh endpoint lives on the accounts host under /api/v1, not under V2ApiPath.
    /// </summary>
    public static Uri RefreshTokenRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, "/api/v1", "auth", "refresh-token");

    public static Uri SummaryRolesRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "summary-roles");

    public static Uri SummaryPurposesRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "summary-purposes");

    public static Uri SummaryTemplatesRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "summary-templates");

    public static Uri SummaryCustomTemplatesRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "summary-custom-templates");

    public static Uri SummaryTemplateQuotaRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "summary-custom-templates", "quota");

    public static Uri SummaryTemplatesRecommendationsRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "summary-templates", "recommendations");

    public static Uri MeetingsRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "meetings");

    public static Uri TranslateTextRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "languages", "translate");

    public static Uri FilesRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "files");

    /// <summary>
    /// Uses InkDomain rather than InkApiDomain. InvokeApiAsync compares request URLs against this
    /// URI to decide whether to return raw bytes.
    /// </summary>
    public static Uri DownloadDocumentRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkDomain, V2ApiPath, "download", "document");

    public static Uri ReurlRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, "/api/v1", "reurl");

    public static Uri AppVersionRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, V2ApiPath, "app", "version");

    public static Uri WorkspacesRequestUri { get; } =
        BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "enterprise", "workspaces");

    public static Uri V1UserRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, "/api/v1", "user");

    public static Uri UserLogoutRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, "/api/v1", "auth", "logout");

    public static Uri V2UserRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, V2ApiPath, "user");

    public static Uri UserLoginRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, "/api/v1", "auth", "login");

    public static Uri CouponReceiveRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, "/api/v1", "coupon-receive");

    public static Uri NewsRequestUri { get; } =
        BuildApiUri(App.AppSettings.AccountsApiDomain, "/api/v1", "news");

    /// <summary>
    /// Sends the file as a multipart part named "image", with a content type taken from the
    /// extension: "avatar.png" gives "image/png". FetchAsync passes multipart content through
    /// without JSON serialization. The streams stay open until the awaited call finishes.
    /// </summary>
    public async Task<ResponseModel> ModifyUserInfoImageAsync(string filePath, string uuid = "me")
    {
        using (var fileStream = new FileStream(filePath, FileMode.Open))
        using (var fileContent = new StreamContent(fileStream))
        using (var content = new MultipartFormDataContent())
        {
            var fileExtensionName = Path.GetExtension(filePath).Trim('.');

            fileContent.Headers.ContentType = new MediaTypeHeaderValue($"image/{fileExtensionName}");
            content.Add(fileContent, "image", Path.GetFileName(filePath));

            var result = await InvokeApiAsync(HttpMethod.Patch, BuildUserInfoImageRequestUri(uuid), content);

            // The dynamic result is a parsed JSON token here, so ToString gives JSON text again,
            // which is then read into the typed model.
            return JsonConvert.DeserializeObject<ResponseModel>(result.ToString());
        }
    }

    /// <summary>
    /// For uuid "me" this yields the V1 user URI followed by "me", the Info segment and "image".
    /// </summary>
    private static Uri BuildUserInfoImageRequestUri(string uuid)
    {
        return V1UserRequestUri.AppendPathSegments(uuid, Info, "image")
            .ToUri();
    }
    /// <summary>
    /// The response is discarded, but a non-success status still throws from InvokeApiAsync.
    /// </summary>
    public async Task CreateSummaryFeedbackAsync(int summaryId,
        CreateSummaryFeedbackRequestModel createSummaryFeedbackRequestModel)
    {
        await InvokeApiAsync(HttpMethod.Put,
            BuildApiUri(App.AppSettings.InkApiDomain, V2ApiPath, "summary", summaryId.ToString(), "feedback"),
            createSummaryFeedbackRequestModel);
    }
    public async Task ChangePasswordAsync(ChangePasswordRequestModel changePasswordRequestModel) =>
        await InvokeApiAsync(HttpMethod.Post, ChangePasswordRequestUri, changePasswordRequestModel);

    private async Task<dynamic> InvokeApiAsync(HttpMethod httpMethod, Uri url, object body = null)
    {
        // The client's default headers are shared by the calls in flight: each call sets them and starts its
        // request (which copies them) under the lock.
        Task<HttpResponseMessage> request;
        lock (_headers)
        {
            // The token is read from local storage on every call, so a token refreshed by another
            // call is picked up.
            SetCookie("access_token", localStorageService.Data.AccessToken);
            ApplyHeaders();
            request = FetchAsync(httpMethod, url, body);
        }

        // Awaited outside the lock, because C# does not allow await inside a lock block.
        HttpResponseMessage response = await request;

        // Only one retry is made. A second 401 falls through to the non-success check and throws.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Throws RefreshTokenException when no new token comes back, in which case the retry
            // is never attempted.
            await RefreshTokenAsync();
            lock (_headers)
            {
                SetCookie("access_token", localStorageService.Data.AccessToken);

                ApplyHeaders();
                request = FetchAsync(httpMethod, url, body);
            }

            response = await request;
        }

        // Read before the status check so the server's error text becomes the exception message.
        var responseContentString = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException(responseContentString, null, response.StatusCode);
        }

        // A substring match, so a download URL with extra path segments or a query string still
        // returns bytes.
        if (url.AbsoluteUri.Contains(DownloadDocumentRequestUri.AbsoluteUri))
        {
            var responseStream = await response.Content.ReadAsStreamAsync();

            using var memoryStream = new MemoryStream();
            await responseStream.CopyToAsync(memoryStream);

            return memoryStream.ToArray();
        }

        // An empty body yields string.Empty. Otherwise the non-generic DeserializeObject returns a
        // Json.NET token such as a JObject or JArray.
        return string.IsNullOrEmpty(responseContentString)
            ? string.Empty
            : JsonConvert.DeserializeObject(responseContentString);
    }

    public async Task RefreshTokenAsync()
    {
        var refreshToken = localStorageService.Data.RefreshToken;
        Task<HttpResponseMessage> request;
        lock (_headers)
        {
            // ApplyHeaders empties _cookies after each use, so the Cookie header built here holds
            // only refresh_token, not the access token.
            SetCookie("refresh_token", refreshToken);
            ApplyHeaders();
            request = FetchAsync(HttpMethod.Post, RefreshTokenRequestUri);
        }

        var response = await request;
        var responseContentString = await response.Content.ReadAsStringAsync();
        var responseContent = JsonConvert.DeserializeObject<ResponseModel>(responseContentString);

        var accessToken = responseContent.AccessToken;

        // Whatever token came back is stored before the emptiness check, so on failure the stored
        // access token becomes empty or null.
        localStorageService.SetData(accessToken: accessToken);

        if (string.IsNullOrEmpty(accessToken))
        {
            throw new RefreshTokenException("refresh token fail, will force logout.");
        }
    }

    /// <summary>
    /// Inserts or overwrites the cookie, then rebuilds the whole Cookie header from the current
    /// cookie set. Entries are joined with ";" and no space: {a:1, b:2} gives "a=1;b=2".
    /// </summary>
    private void SetCookie(string key, string value)
    {
        if (!_cookies.TryAdd(key, value))
        {
            _cookies[key] = value;
        }

        var cookies = new List<string>();
        foreach (var cookie in _cookies)
        {
            cookies.Add($"{cookie.Key}={cookie.Value}");
        }

        var cookiesString = string.Join(";", cookies);

        if (!_headers.TryAdd("Cookie", cookiesString))
        {
            _headers["Cookie"] = cookiesString;
        }
    }

    /// <summary>
    /// Replaces the client's default headers wholesale with _headers. Callers hold the _headers
    /// lock because the client is shared.
    /// </summary>
    private void ApplyHeaders()
    {
        _httpClient.DefaultRequestHeaders.Clear();

        foreach (var header in _headers)
        {
            _httpClient.DefaultRequestHeaders.Add(header.Key, header.Value);
        }

        // Clearing here means each request's Cookie header contains only the cookies set since the
        // previous apply. The "Cookie" entry itself stays in _headers.
        _cookies.Clear();
    }

    private async Task<HttpResponseMessage> FetchAsync(HttpMethod httpMethod, Uri requestUri,
        object requestBody = null)
    {
        HttpContent content;
        if (requestBody is MultipartFormDataContent multipartFormDataContent)
        {
            content = multipartFormDataContent;
        }
        else
        {

            // A null body still sends an empty application/json body for POST, PUT and PATCH.
            var serializedRequestBody = requestBody != null ? JsonConvert.SerializeObject(requestBody) : string.Empty;
            content = new StringContent(serializedRequestBody, Encoding.UTF8, "application/json");
        }

        HttpResponseMessage response;
        // GET and DELETE ignore the prepared content. Any other verb throws, and because this
        // method is async the exception surfaces when the returned task is awaited.
        switch (httpMethod.ToString())
        {
            case "GET":
                response = await _httpClient.GetAsync(requestUri);
                break;
            case "POST":
                response = await _httpClient.PostAsync(requestUri, content);
                break;
            case "PATCH":
                response = await _httpClient.PatchAsync(requestUri, content);
                break;
            case "PUT":
                response = await _httpClient.PutAsync(requestUri, content);
                break;
            case "DELETE":
                response = await _httpClient.DeleteAsync(requestUri);
                break;
            default:
                throw new ArgumentException("Only support http verbs with: GET, POST, PUT, PATCH, DELETE.");
        }

        return response;
    }

    private static Uri BuildUriWithQueryString<T>(Uri uri, T requestModel)
    {
        // Any query already on the URI is replaced by the model's query, not merged with it.
        var uriBuilder = new UriBuilder(uri)
        {
            Query = ToQueryString(requestModel),
        };

        return uriBuilder.Uri;
    }

    /// <summary>
    /// Round-trips through JSON, so property names follow the model's serialization settings. Null
    /// properties are dropped. Each array element repeats the key, and names and values are
    /// URL-encoded with spaces as "+". For example, {Ids:[1,2], Q:"a b", X:null} gives
    /// "Ids=1&amp;Ids=2&amp;Q=a+b".
    /// </summary>
    private static string ToQueryString<T>(T obj)
    {
        var queryString = JsonConvert.SerializeObject(obj);
        var properties = JObject.Parse(queryString).Properties().Where(p => p.Value.Type != JTokenType.Null)
            .SelectMany(p =>
            {
                if (p.Value.Type == JTokenType.Array)
                {
                    return ((JArray)p.Value).Select((value, index) =>
                        HttpUtility.UrlEncode(p.Name) + "=" + HttpUtility.UrlEncode(value.ToString()));
                }

                // A nested object has no special case, so its value becomes its JSON text,
                // URL-encoded.
                return new[] { HttpUtility.UrlEncode(p.Name) + "=" + HttpUtility.UrlEncode(p.Value.ToString()) };
            });

        return string.Join("&", properties);
    }
}
