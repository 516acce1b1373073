/*
 * Maps a JSON object onto plain properties: a bundle id, name and plan level, an exchanged flag, a
 * status string, an integer setting type and a day count. Missing keys leave zero, false or an
 * empty string.
 */
using Newtonsoft.Json;

namespace AlbeMex.Models.ResponseModels
{
    public class CouponReceiveModel
    {
        [JsonProperty("bundle_id")]
        public int BundleId { get; set; }

        [JsonProperty("bundle_name")]
        public string BundleName { get; set; } = string.Empty;

        [JsonProperty("plan_level")]
        public int PlanLevel { get; set; }

        [JsonProperty("is_exchanged")]
        public bool IsExchanged { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; } = string.Empty;

        [JsonProperty("coupon_setting_type")]
        public int CouponSettingType { get; set; }

        [JsonProperty("subscription_days")]
        public int SubscriptionDays { get; set; }
    }
}
