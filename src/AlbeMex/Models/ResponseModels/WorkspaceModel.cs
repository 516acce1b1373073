/*
 * Deserialization targets for workspace data. One class holds a workspace's alias, name,
 * ownership, member name and optional logo; the other is a page wrapper with a total and a list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlbeMex.Models.ResponseModels;

public class WorkspaceModel
{
    [JsonProperty("workspace_alias")]
    public string WorkspaceAlias { get; set; } = string.Empty;

    [JsonProperty("workspace_name")]
    public string WorkspaceName { get; set; } = string.Empty;

    [JsonProperty("is_owner")]
    public bool IsOwner { get; set; }

    [JsonProperty("member_name")]
    public string MemberName { get; set; } = string.Empty;

    [JsonProperty("workspace_logo_url")]
    public string? WorkspaceLogoUrl { get; set; }

    /// <summary>
    /// It has no JsonProperty attribute, so Newtonsoft matches it by its C# name, ignoring case,
    /// rather than by a snake_case key.
    /// </summary>
    public int MemberCount { get; set; }

}

public class WorkspacesModel
{
    public int Total { get; set; }

    /// <summary>
    /// Null when the payload has no data.
    /// </summary>
    public IEnumerable<WorkspaceModel>? Data { get; set; }
}
