/*
 * JSON body whose only field is the bundle id taken from app settings.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.RequestModels;

public class UserSubscriptionRequestModel
{
    [JsonProperty("bundle_id")]
    public int BundleId { get; set; } = App.AppSettings.BundleId;
}
