/*
 * Sends the bundle id from app settings and a platform string, "desktop" by default, as JSON.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

internal class AppVersionRequestModel
{
    [JsonProperty("bundle")]
    public int Bundle { get; } = App.AppSettings.BundleId;

    [JsonProperty("platform")]
    public string Platform { get; set; } = "desktop";
}
