/*
 * Holds mutable session state: the user level and expiry, profile fields, several status flags,
 * and workspace, feature-toggle and quota data. The strings default to empty, but ProfilePicture,
 * Workspace, FeatureToggles and Quota stay null until they are assigned.
 */
using System;
using AlbeMex.Models.ResponseModels;

namespace AlbeMex.Models;

public class GlobalStateModel
{
    public int UserLevel { get; set; }
    public DateTime ExpiredAt { get; set; }
    public string Nickname { get; set; } = string.Empty;
    public string ProfilePicture { get; set; }
    public string Account { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool IsManuallyClosed { get; set; }
    public bool IsStartBilling { get; set; }
    public bool IsUploadingForRecovery { get; set; }
    public bool IsRecorderRunning { get; set; }
    public bool IsVersionVerified { get; set; }
    public string ForceLogoutMessage { get; set; } = string.Empty;
    public WorkspaceModel Workspace { get; set; }
    public WorkspaceFeatureToggleModel FeatureToggles { get; set; }
    public QuotaModel Quota { get; set; }
    /// <summary>
    /// Get-only and created together with the object, so the same cache instance lasts as long as
    /// this state does.
    /// </summary>
    public ApiCacheModel ApiCache { get; } = new();
}
