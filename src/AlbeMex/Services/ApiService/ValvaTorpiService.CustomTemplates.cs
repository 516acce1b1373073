/*
 * Wraps the remote API's summary template and custom template endpoints. Each method builds a
 * request URI with Flurl, passes it to InvokeApiAsync, and turns the returned JSON into models
 * with Newtonsoft.Json. The custom template calls target either the global collection URI or a
 * per-workspace one, chosen by whether workspaceAlias is empty.
 */
using AlbeMex.Models;
using AlbeMex.Models.RequestModels;
using AlbeMex.Models.ResponseModels;
using Flurl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;


namespace AlbeMex.Services.ApiService;

public partial class ValvaTorpiService : IValvaTorpiService
{
    #region Summary template

    public async Task<SummaryTemplateModel> GetSummaryTemplateAsync(int templateId)
    {
        // The template id becomes a path segment, so id 7 gives SummaryTemplatesRequestUri
        // followed by /7.
        Uri url = SummaryTemplatesRequestUri
            .AppendPathSegment(templateId)
            .ToUri();

        // no workspace alias needed
        var response = await InvokeApiAsync(HttpMethod.Get, url);
        return JsonConvert.DeserializeObject<SummaryTemplateModel>(response.result.ToString());
    }

    #endregion

    #region Summary custom template
    
    /// <summary>
    /// The alias comes first, then the fixed collection name, so alias "team-a" yields
    /// WorkspacesRequestUri/team-a/summary-custom-templates.
    /// </summary>
    public static Uri BuildWorkspaceSummaryCustomTemplatesRequestUri(string workspaceAlias)
    {
        return WorkspacesRequestUri
            .AppendPathSegments(workspaceAlias, "summary-custom-templates")
            .ToUri();
    }

    public async Task<IEnumerable<SummaryCustomTemplateModel>> GetSummaryCustomTemplatesAsync(
        SummaryCustomTemplatesRequestModel? summaryCustomTemplatesRequestModel = default,
        string workspaceAlias = "")
    {
        // Only an exact empty string selects the global collection; a null alias fails the
        // comparison and takes the workspace branch.
        var url = workspaceAlias == string.Empty
            ? SummaryCustomTemplatesRequestUri
            : BuildWorkspaceSummaryCustomTemplatesRequestUri(workspaceAlias);

        // With no request model, the bare collection URI is sent; otherwise
        // BuildUriWithQueryString adds the model's values as a query string.
        Uri requestUrl = summaryCustomTemplatesRequestModel == null ? url : BuildUriWithQueryString(url, summaryCustomTemplatesRequestModel);

        var response = await InvokeApiAsync(HttpMethod.Get, requestUrl);
        return JsonConvert.DeserializeObject<IEnumerable<SummaryCustomTemplateModel>>(response.result.ToString());
    }

    public async Task<SummaryCustomTemplateModel> GetSummaryCustomTemplateAsync(int customTemplateId,
        string workspaceAlias = "")
    {
        var url = workspaceAlias == string.Empty
            ? SummaryCustomTemplatesRequestUri
            : BuildWorkspaceSummaryCustomTemplatesRequestUri(workspaceAlias);

        // The id is appended after whichever collection was chosen, so the same id is looked up
        // inside the workspace when an alias is given.
        Uri requestUrl = url.AppendPathSegment(customTemplateId)
            .ToUri();

        var response = await InvokeApiAsync(HttpMethod.Get, requestUrl);
        return JsonConvert.DeserializeObject<SummaryCustomTemplateModel>(response.result.ToString());
    }

    public async Task<SummaryCustomTemplateModel> CreateSummaryCustomTemplateAsync(
        CreateSummaryCustomTemplateRequestModel createSummaryCustomTemplateRequestModel, string workspaceAlias = "")
    {
        var url = workspaceAlias == string.Empty
            ? SummaryCustomTemplatesRequestUri
            : BuildWorkspaceSummaryCustomTemplatesRequestUri(workspaceAlias);

        // Creation sends PUT to the collection URI itself with the request model as the body, and
        // no id in the path.
        var response = await InvokeApiAsync(HttpMethod.Put, url, createSummaryCustomTemplateRequestModel);
        return JsonConvert.DeserializeObject<SummaryCustomTemplateModel>(response.result.ToString());
    }

    public async Task<ResponseModel> DeleteSummaryCustomTemplateAsync(int customTemplateId,
        string workspaceAlias = "")
    {
        var url = workspaceAlias == string.Empty
            ? SummaryCustomTemplatesRequestUri
            : BuildWorkspaceSummaryCustomTemplatesRequestUri(workspaceAlias);

        Uri requestUrl = url.AppendPathSegment(customTemplateId)
            .ToUri();

        var response = await InvokeApiAsync(HttpMethod.Delete, requestUrl);
        return JsonConvert.DeserializeObject<ResponseModel>(response.ToString());
    }

    #endregion
}
